/*
 * A captured frame with its size, byte length and pixel format. Its pixels can be copied into a
 * managed array or native memory, and the frame can be cloned.
 */
using System;

namespace ScreenRecorder.Imaging
{
    public interface IImage
    {
        int Width { get; }

        int Height { get; }

        int Length { get; }

        IImageFormat Format { get; }

        void CopyTo(byte[] buffer);

        void CopyTo(IntPtr buffer);

        IImage Clone(bool throwIfDisposed = false);
    }
}
