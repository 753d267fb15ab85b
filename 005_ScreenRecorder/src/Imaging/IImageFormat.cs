/*
 * Describes a pixel format. GetLength returns the byte size of a frame with the given width and
 * height.
 */
namespace ScreenRecorder.Imaging
{
    public interface IImageFormat
    {
        /// <summary>
        /// 像素格式
        /// </summary>
        string PixelFormat { get; }

        int GetLength(int width, int height);
    }
}
