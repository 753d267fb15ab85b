/*
 * Captures a screen region with GDI. Each Capture reads the current region bounds, copies that
 * screen rectangle into a new 32bpp bitmap, draws the cursor when asked and wraps the bitmap as an
 * Rgb32Image. Apart from the region resolved in the constructor, nothing is kept between captures.
 */
using System;
using System.Drawing;
using ScreenRecorder.Common;
using ScreenRecorder.Sys;

namespace ScreenRecorder.Imaging
{
    public class GdiImageCapture : DisposableBase, IImageCapture
    {
        public IImageFormat Format => r_format;
        public Rectangle Bounds => GetBounds();
        public bool DrawMouse => r_drawMouse;

        public GdiImageCapture(IRegionProvider regionProvider, bool drawMouse)
        {
            if (regionProvider == null) throw new ArgumentNullException(nameof(regionProvider));
            _region = regionProvider.GetRegion();
            r_drawMouse = drawMouse;
        }

        public Rectangle GetBounds()
        {
            return _region.GetBounds();
        }

        public IImage Capture()
        {
            var rect = GetBounds();
            var bitmap = new Bitmap(rect.Width, rect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                // The screen area starting at rect.Location is copied to the bitmap origin, so
                // bitmap pixel (0,0) is the region's top-left corner.
                graphics.CopyFromScreen(rect.Location, Point.Empty, rect.Size, CopyPixelOperation.SourceCopy);
                if (DrawMouse)
                {
                    MouseCursor.Draw(graphics, rect);
                }

                return new Rgb32Image(bitmap);
            }
        }

        protected override void Dispose(bool disposing)
        {
            _region?.TryDispose();
        }

        private readonly bool r_drawMouse;
        private IRegion _region;
        private readonly IImageFormat r_format = new Rgb32ImageFormat();
    }
}
