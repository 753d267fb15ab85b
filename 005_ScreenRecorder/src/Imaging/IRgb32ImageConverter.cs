/*
 * Produces RGB32 data from an image, either as a cloned image or copied into a managed array or
 * native memory.
 */
using System;

namespace ScreenRecorder.Imaging
{
    public interface IRgb32ImageConverter
    {
        IImage CloneRgb32(bool throwIfDisposed = false);
        void CopyRgb32To(byte[] buffer);
        void CopyRgb32To(IntPtr buffer);
    }
}
