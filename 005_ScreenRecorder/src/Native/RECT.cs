/*
 * Four ints in declared order, matching the Win32 RECT layout for native calls.
 */
using System.Runtime.InteropServices;

namespace ScreenRecorder.Native
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
