/*
 * Factory that supplies an IMediaCutter instance.
 */
namespace ScreenRecorder.Media
{
    public interface IMediaCutterProvider
    {
        IMediaCutter GetCutter();
    }
}
