/*
 * Managed layout of the Win32 CURSORINFO structure. cbSize must be set to the struct's byte size
 * before calling GetCursorInfo.
 */
using System;
using System.Drawing;

namespace ScreenRecorder.Native
{
    // C#中bool是1字节，而win32的bool是4字节。GetCursorInfo中需要4字节，否则会提示cbSize无效
    struct CursorInfo
    {
        public int cbSize;
        public CursorFlags flags;
        public IntPtr hCursor;
        public Point ptScreenPos;
    }
}
