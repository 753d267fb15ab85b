/*
 * Stores a region provider and the cursor flag, and builds a new GdiImageCapture on each
 * GetImageCapture call. Each capture resolves its own region from the provider when constructed.
 */
using System;
using ScreenRecorder.Sys;

namespace ScreenRecorder.Imaging
{
    public class GdiImageCaptureProvider : IImageCaptureProvider
    {
        public GdiImageCaptureProvider(IRegionProvider regionProvider, bool drawMouse)
        {
            r_regionProvider = regionProvider ?? throw new ArgumentNullException(nameof(regionProvider));
            r_drawMouse = drawMouse;
        }

        public IImageCapture GetImageCapture()
        {
            return new GdiImageCapture(r_regionProvider, r_drawMouse);
        }

        private readonly bool r_drawMouse;
        private readonly IRegionProvider r_regionProvider;
    }
}
