/*
 * Cursor state flag from Win32 GetCursorInfo; CURSOR_SHOWING means the cursor is visible.
 */
using System;

namespace ScreenRecorder.Native
{
    [Flags]
    enum CursorFlags
    {
        CURSOR_SHOWING = 0x00000001
    }
}
