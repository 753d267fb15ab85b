/*
 * Captures a screen region through DXGI desktop duplication across every monitor. The constructor
 * resolves the region once. Then, for each screen, it finds the adapter whose outputs include that
 * screen's device name and opens a D3D11 device and a duplicated output there. Capture allocates a
 * bitmap the size of the current region bounds. For each screen that overlaps it, Capture copies
 * the overlapping rectangle from a newly acquired frame, or from the previous composite when that
 * screen has no new frame. The composite is cached before the cursor is drawn, so the cached image
 * never holds a cursor.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using ScreenRecorder.Common;
using ScreenRecorder.Native;
using ScreenRecorder.Sys;
using SharpDX.DXGI;
using Resource = SharpDX.DXGI.Resource;

namespace ScreenRecorder.Imaging
{
    public class DxgiImageCapture : DisposableBase, IImageCapture
    {
        public IImageFormat Format => r_format;
        public Rectangle Bounds => GetBounds();
        public bool DrawMouse => r_drawMouse;

        public DxgiImageCapture(IRegionProvider regionProvider, bool drawMouse)
        {
            if (regionProvider == null) throw new ArgumentNullException(nameof(regionProvider));
            _region = regionProvider.GetRegion();
            r_drawMouse = drawMouse;

            // The screen list is a snapshot taken once, and the screen manager is disposed as soon
            // as it has been read.
            var screenManager = ProviderFactory.CreateScreenManagerProvider().GetScreenManager();
            var screens = screenManager.GetAllScreens().ToArray();
            screenManager.TryDispose();

            _dxSessions = new DxSession[screens.Length];
            _factory1 = new Factory1();
            // Each adapter is paired with its outputs. The dictionary serves to find each screen's
            // adapter and then to dispose the adapters that have no outputs.
            var adapterPairs = _factory1.Adapters1.ToDictionary(k => k, v => v.Outputs);
            for (var i = 0; i < screens.Length; i++)
            {
                var screen = screens[i];
                var dxSession = _dxSessions[i] = new DxSession();
                // Picks the first adapter that owns an output whose device name equals the
                // screen's name.
                dxSession.Adapter1 = adapterPairs.FirstOrDefault(p => p.Value.Any(x => x.Description.DeviceName == screen.Name)).Key;
                dxSession.Device = new SharpDX.Direct3D11.Device(dxSession.Adapter1);
                dxSession.Screen = screen;
                dxSession.Output = dxSession.Adapter1.GetOutput(screen.Index);
                dxSession.Output1 = dxSession.Output.QueryInterface<Output1>();
                // The duplication is bound to this session's device, which is also the device that
                // later copies and maps each frame.
                dxSession.DuplicatedOutput = dxSession.Output1.DuplicateOutput(dxSession.Device);
            }
            // An adapter with no outputs cannot match any screen, so no session holds it, and it
            // is disposed here. Matched adapters are disposed with their sessions.
            foreach (var kv in adapterPairs)
            {
                if (kv.Value.Count() == 0)
                {
                    kv.Key.TryDispose();
                }
            }
        }

        public Rectangle GetBounds()
        {
            return _region.GetBounds();
        }

        public IImage Capture()
        {
            var captureBounds = GetBounds();
            // Only screens overlapping the capture rectangle are polled. Frames on the other
            // screens are not acquired at all.
            var dxSessions = _dxSessions.Where(p => p.Screen.Bounds.IntersectsWith(captureBounds)).ToArray();
            var bitmap = new Bitmap(captureBounds.Width, captureBounds.Height, PixelFormat.Format32bppArgb);
            var hasFrames = false;
            foreach (var dxSession in dxSessions)
            {
                if (CaptureOne(dxSession, bitmap, captureBounds))
                {
                    hasFrames = true;
                }
            }
            // The cache is replaced only when at least one screen delivered a new frame. Screens
            // without one were already filled from the old cache, so the new clone is still a
            // complete composite.
            if (hasFrames)
            {
                if (_lastFrameImage != null) _lastFrameImage.TryDispose();
                _lastFrameImage = bitmap.Clone() as Bitmap;
            }

            // The cursor is drawn after cloning, so the fallback path never copies an old cursor
            // position into a later frame.
            if (r_drawMouse)
            {
                MouseCursor.Draw(bitmap, captureBounds);
            }

            return new Rgb32Image(bitmap);
        }

        /// <summary>
        /// Copies srcRect of src to destPoint in dest, one row at a time. The rows pass through a
        /// managed buffer because Marshal.Copy only goes between pointers and arrays. Row length
        /// comes from src's pixel format, so dest is expected to match it. Both bitmaps here are
        /// 32bpp ARGB.
        /// </summary>
        private static void CopyRegion(Bitmap src, Rectangle srcRect, Bitmap dest, Point destPoint, ref byte[] lineBuffer)
        {
            var srcData = src.LockBits(srcRect, ImageLockMode.ReadOnly, src.PixelFormat);
            var destRect = new Rectangle(destPoint, srcRect.Size);
            var destData = dest.LockBits(destRect, ImageLockMode.WriteOnly, dest.PixelFormat);
            try
            {
                var bytesPerPixel = Image.GetPixelFormatSize(src.PixelFormat) / 8;
                var srcStride = srcData.Stride;
                var destStride = destData.Stride;
                var srcRectWidth = srcRect.Width;
                var srcRectHeight = srcRect.Height;
                var lineBytes = srcRectWidth * bytesPerPixel;

                // The buffer is kept across calls and reallocated only when the row size changes.
                // For example, a 280-pixel-wide 32bpp rectangle needs 1120 bytes.
                if (lineBuffer == null || lineBuffer.Length != lineBytes)
                {
                    lineBuffer = new byte[lineBytes];
                }

                for (var i = 0; i < srcRectHeight; i++)
                {
                    // Stride is used for each row because locked bitmap rows can be padded beyond
                    // width × bytes per pixel.
                    var srcScan0 = srcData.Scan0 + i * srcStride;
                    var destScan0 = destData.Scan0 + i * destStride;
                    Marshal.Copy(srcScan0, lineBuffer, 0, lineBytes);
                    Marshal.Copy(lineBuffer, 0, destScan0, lineBytes);
                }
            }
            finally
            {
                src.UnlockBits(srcData);
                dest.UnlockBits(destData);
            }
        }

        /// <summary>
        /// Fills the part of bitmap that this screen overlaps and returns true only when a new
        /// duplicated frame was copied. When no frame arrives, it reuses the last composite for
        /// that rectangle and returns false.
        /// </summary>
        private bool CaptureOne(DxSession dxSession, Bitmap bitmap, Rectangle captureBounds)
        {
            var screenBounds = dxSession.Screen.Bounds;
            var copyX = Math.Max(captureBounds.X, screenBounds.X);
            var copyY = Math.Max(captureBounds.Y, screenBounds.Y);
            // Both rectangles cover the overlap: srcRect is in screen-local coordinates and
            // destRect is in bitmap coordinates. For example, a 400×300 capture at (1800,0) over a
            // screen at (1920,0) gives srcRect (0,0,280,300) and destRect (120,0,280,300).
            var srcRect = new Rectangle(copyX - screenBounds.X, copyY - screenBounds.Y, Math.Min(captureBounds.Right, screenBounds.Right) - copyX, Math.Min(captureBounds.Bottom, screenBounds.Bottom) - copyY);
            var destRect = new Rectangle(copyX - captureBounds.X, copyY - captureBounds.Y, Math.Min(captureBounds.Right, screenBounds.Right) - copyX, Math.Min(captureBounds.Bottom, screenBounds.Bottom) - copyY);

            Resource screenResource = null;
            OutputDuplicateFrameInformation duplicateFrameInformation;
            // A zero timeout makes this a non-blocking poll, and the null check below handles the
            // case where no frame resource came back.
            var acquireResult = dxSession.DuplicatedOutput.TryAcquireNextFrame(0, out duplicateFrameInformation, out screenResource);
            if (screenResource == null)
            {
                if (_lastFrameImage != null)
                {
                    // The last composite is already in bitmap coordinates, so destRect serves as
                    // both the source rectangle and the target location.
                    CopyRegion(_lastFrameImage, destRect, bitmap, destRect.Location, ref _lineBuffer);
                }
                return false;
            }
            try
            {
                using (screenResource)
                {
                    using (var screenTexture2D = screenResource.QueryInterface<SharpDX.Direct3D11.Texture2D>())
                    {
                        var srcTextureDescription = screenTexture2D.Description;
                        // Reading pixels on the CPU needs a staging texture with Read access. The
                        // frame is therefore first copied into one of the same size and format.
                        var destTextureDescription = new SharpDX.Direct3D11.Texture2DDescription
                        {
                            Width = srcTextureDescription.Width,
                            Height = srcTextureDescription.Height,
                            ArraySize = 1,
                            BindFlags = SharpDX.Direct3D11.BindFlags.None,
                            CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Read,
                            Format = srcTextureDescription.Format,
                            MipLevels = 1,
                            OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None,
                            SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
                            Usage = SharpDX.Direct3D11.ResourceUsage.Staging
                        };
                        using (var destTexture2D = new SharpDX.Direct3D11.Texture2D(dxSession.Device, destTextureDescription))
                        {
                            dxSession.Device.ImmediateContext.CopyResource(screenTexture2D, destTexture2D);

                            var mappedSubresource = dxSession.Device.ImmediateContext.MapSubresource(destTexture2D, 0, SharpDX.Direct3D11.MapMode.Read, SharpDX.Direct3D11.MapFlags.None);
                            try
                            {
                                // Only destRect is locked, so Scan0 is the overlap's top-left
                                // corner in the bitmap.
                                var destData = bitmap.LockBits(destRect, ImageLockMode.ReadWrite, bitmap.PixelFormat);
                                for (var y = srcRect.Y; y < srcRect.Bottom; y++)
                                {
                                    // Four bytes per pixel are assumed for the duplicated texture,
                                    // matching the 32bpp bitmap. RowPitch is the mapped row width
                                    // and can be larger than Width × 4.
                                    var srcPoint = mappedSubresource.DataPointer + y * mappedSubresource.RowPitch + srcRect.X * 4;
                                    var destPoint = destData.Scan0 + (y - srcRect.Y) * destData.Stride;
                                    Kernel32.CopyMemory(destPoint, srcPoint, srcRect.Width * 4);
                                }
                                bitmap.UnlockBits(destData);
                            }
                            finally
                            {
                                dxSession.Device.ImmediateContext.UnmapSubresource(destTexture2D, 0);
                            }
                        }
                    }
                }
            }
            finally
            {
                // ReleaseFrame is called only after a successful acquire, so each acquired frame
                // is released before the next poll on this output.
                if (acquireResult.Success)
                {
                    dxSession.DuplicatedOutput?.ReleaseFrame();
                }
            }

            return true;
        }

        /// <summary>
        /// Releases the region, the factory and each session's DXGI and D3D objects, then drops the
        /// cached frame and the line buffer. The session array is nulled, so a repeated call skips
        /// the sessions.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _region?.TryDispose();

            _factory1?.TryDispose();
            _factory1 = null;

            if (_dxSessions != null)
            {
                foreach (var dxs in _dxSessions)
                {
                    dxs.Adapter1?.TryDispose();
                    dxs.Device?.TryDispose();
                    dxs.Output?.TryDispose();
                    dxs.Output1?.TryDispose();
                    dxs.DuplicatedOutput?.TryDispose();
                }
                _dxSessions = null;
            }
            _lastFrameImage?.TryDispose();
            _lastFrameImage = null;
            _lineBuffer = null;
        }

        private readonly bool r_drawMouse;
        private IRegion _region;
        private Factory1 _factory1;
        private DxSession[] _dxSessions;
        /// <summary>
        /// The last composite without the cursor. It is the source for screens that have no new
        /// frame.
        /// </summary>
        private Bitmap _lastFrameImage;
        /// <summary>
        /// Scratch row buffer reused by CopyRegion.
        /// </summary>
        private byte[] _lineBuffer;
        private readonly IImageFormat r_format = new Rgb32ImageFormat();

        /// <summary>
        /// Per-screen DXGI and D3D objects, created in the constructor and released in Dispose.
        /// </summary>
        private class DxSession
        {
            public Adapter1 Adapter1;
            public SharpDX.Direct3D11.Device Device;
            public Output Output;
            public Output1 Output1;
            public OutputDuplication DuplicatedOutput;
            public ScreenInfo Screen;
        }
    }
}
