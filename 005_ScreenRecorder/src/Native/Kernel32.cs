using System;

namespace ScreenRecorder.Native
{
    internal static class Kernel32
    {
        /// <summary>
        /// Copies length bytes between unmanaged blocks.
        /// </summary>
        public static unsafe void CopyMemory(IntPtr dest, IntPtr src, int length)
        {
            Buffer.MemoryCopy(src.ToPointer(), dest.ToPointer(), length, length);
        }
    }
}
