/*
 * Wraps a GDI+ Bitmap and exposes its pixels as raw 32-bit ARGB bytes, copied either into a
 * managed array or to an unmanaged address. Both copy paths lock the bitmap's bits read-only in
 * 32bpp ARGB format, copy Length bytes starting at the first scan line, and unlock in a finally
 * block. One lock object serializes copying, cloning and disposal, so the bitmap is not released
 * while another thread is inside those members. The Rgb32 converter methods forward to the plain
 * copy and clone methods.
 */
using ScreenRecorder.Native;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ScreenRecorder.Imaging
{
    public class Rgb32Image : IImage, IRgb32ImageConverter, IDisposable
    {
        private Bitmap _bitmap;

        /// <summary>
        /// After Dispose sets the bitmap to null, Width and Height throw ObjectDisposedException,
        /// and so does Length, which is computed from them.
        /// </summary>
        public int Width => (_bitmap ?? throw new ObjectDisposedException("Rgb32Image")).Width;

        public int Height => (_bitmap ?? throw new ObjectDisposedException("Rgb32Image")).Height;

        public int Length => Format.GetLength(Width, Height);

        public IImageFormat Format => r_format;

        private readonly object r_syncLock = new object();

        private readonly IImageFormat r_format = new Rgb32ImageFormat();

        private bool disposedValue;

        public Rgb32Image(Bitmap bitmap)
        {
            _bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
        }

        public void CopyTo(byte[] buffer)
        {
            lock (r_syncLock)
            {
                // Requesting Format32bppArgb makes GDI+ present the pixels in that layout whatever
                // format the bitmap stores internally.
                BitmapData bitmapData = _bitmap.LockBits(new Rectangle(Point.Empty, _bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    // Length bytes are read from Scan0, so the destination array must hold at
                    // least that many.
                    Marshal.Copy(bitmapData.Scan0, buffer, 0, Length);
                }
                finally
                {
                    _bitmap.UnlockBits(bitmapData);
                }
            }
        }

        public void CopyTo(IntPtr buffer)
        {
            lock (r_syncLock)
            {
                BitmapData bitmapData = _bitmap.LockBits(new Rectangle(Point.Empty, _bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    Kernel32.CopyMemory(buffer, bitmapData.Scan0, Length);
                }
                finally
                {
                    _bitmap.UnlockBits(bitmapData);
                }
            }
        }

        public IImage Clone(bool throwIfDisposed = false)
        {
            lock (r_syncLock)
            {
                // A disposed image yields null by default, and callers that pass true get
                // ObjectDisposedException instead.
                if (_bitmap == null)
                {
                    if (throwIfDisposed)
                    {
                        throw new ObjectDisposedException("Rgb32Image");
                    }

                    return null;
                }

                return new Rgb32Image(_bitmap.Clone() as Bitmap);
            }
        }

        public void CopyRgb32To(byte[] buffer) => CopyTo(buffer);

        public void CopyRgb32To(IntPtr buffer) => CopyTo(buffer);

        public IImage CloneRgb32(bool throwIfDisposed = false) => Clone(throwIfDisposed);

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    lock (r_syncLock)
                    {
                        // Runs under the lock so that a copy or clone already in progress finishes
                        // before the bitmap is released.
                        _bitmap?.Dispose();
                        _bitmap = null;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
