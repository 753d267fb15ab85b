using ScreenRecorder.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScreenRecorder.Common
{
    public static class ImageCopyHeper
    {
        /// <summary>
        /// Copies the rgb32 image into the bitmap, creating a new bitmap when there is none or its
        /// size differs.
        /// </summary>
        public static void RenderWriteableBitmap(IImage image, ref WriteableBitmap bmp)
        {
            if (bmp == null || bmp.PixelWidth != image.Width || bmp.PixelHeight != image.Height)
            {
                bmp = new WriteableBitmap(image.Width, image.Height, 96, 96, PixelFormats.Bgr32, null);
            }

            bmp.Lock();
            try
            {
                image.CopyTo(bmp.BackBuffer);
                bmp.AddDirtyRect(new Int32Rect(0, 0, image.Width, image.Height));
            }
            finally
            {
                bmp.Unlock();
            }
        }
    }
}
