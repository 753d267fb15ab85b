/*
 * Describes a 32-bit pixel format named rgb32, which uses four bytes per pixel.
 */
namespace ScreenRecorder.Imaging
{
    public class Rgb32ImageFormat : IImageFormat
    {
        public string PixelFormat => "rgb32";

        public int GetLength(int width, int height)
        {
            // Rows have no padding. For example, 1920×1080 gives 8,294,400 bytes.
            return width * height * 4;
        }
    }
}
