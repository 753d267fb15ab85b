/*
 * Stores a region provider and the cursor flag, and builds a new DxgiImageCapture on each
 * GetImageCapture call. Each capture resolves its own region and opens its own duplication
 * sessions.
 */
using System;
using ScreenRecorder.Sys;

namespace ScreenRecorder.Imaging
{
    public class DxgiImageCaptureProvider : IImageCaptureProvider
    {
        public DxgiImageCaptureProvider(IRegionProvider regionProvider, bool drawMouse)
        {
            r_regionProvider = regionProvider ?? throw new ArgumentNullException(nameof(regionProvider));
            r_drawMouse = drawMouse;
        }

        public IImageCapture GetImageCapture()
        {
            return new DxgiImageCapture(r_regionProvider, r_drawMouse);
        }

        private readonly bool r_drawMouse;
        private readonly IRegionProvider r_regionProvider;
    }
}
