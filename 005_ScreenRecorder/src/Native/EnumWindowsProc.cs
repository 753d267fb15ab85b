/*
 * Callback signature for Win32 EnumWindows; returning false stops the enumeration.
 */
using System;

namespace ScreenRecorder.Native
{
    delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
}
