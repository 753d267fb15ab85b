/*
 * Factory that supplies an IImageCapture instance.
 */
namespace ScreenRecorder.Imaging
{
    public interface IImageCaptureProvider
    {
        IImageCapture GetImageCapture();
    }
}
