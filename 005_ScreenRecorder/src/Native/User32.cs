using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace ScreenRecorder.Native
{
    /// <summary>
    /// Bool returns marshal as the 4-byte Win32 BOOL by default, which matches these functions.
    /// System.Drawing.Point holds two ints in sequence, the same layout as the native POINT, so it
    /// can be passed by value or by ref. No SetLastError is requested, so Marshal.GetLastWin32Error
    /// does not reflect failures of these calls.
    /// </summary>
    internal static class User32
    {
        /// <summary>
        /// No CharSet is given, so string and StringBuilder parameters marshal as ANSI and
        /// GetClassName, FindWindow and GetWindowText bind to their A variants. Text outside the
        /// system code page comes back altered. A StringBuilder passed with nMaxCount needs at
        /// least that capacity, because the count includes the terminating null.
        /// GetWindowTextLength excludes that null, so a buffer for GetWindowText needs that length
        /// plus one. For example, a 5-character title needs capacity 6 and nMaxCount 6.
        /// </summary>
        private const string DllName = "user32.dll";

        /// <summary>
        /// Retrieves information about the global cursor.
        /// </summary>
        /// <param name="pci">Information about the global cursor.</param>
        /// <returns>Operation succeed or not.</returns>
        [DllImport(DllName)]
        public static extern bool GetCursorInfo(ref CursorInfo pci);

        /// <summary>
        /// Gets physical bounds of window in virtual desktop.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <param name="rect">Physical bounds of window in virtual desktop.</param>
        /// <returns>Failed or succeed.</returns>
        [DllImport(DllName)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>
        /// Check whether window is valid and exist.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <returns>True for valid and false for invalid.</returns>
        [DllImport(DllName)]
        public static extern bool IsWindow(IntPtr hWnd);

        /// <summary>
        /// Gets client bounds of window, use ClientToScreen to convert to screen coordinates.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <param name="lpRect">Client bounds of window.</param>
        /// <returns>Failed or succeed.</returns>
        [DllImport(DllName)]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Converts the client-area coordinates of a specified point to screen coordinates.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <param name="lpPoint">Client coordinates to be converted to screen coordinates.</param>
        /// <returns>Failed or succeed.</returns>
        [DllImport(DllName)]
        public static extern bool ClientToScreen(IntPtr hWnd, ref Point lpPoint);

        /// <summary>
        /// Converts the screen coordinates of a specified point on the screen to client-area coordinates.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <param name="lpPoint">Screen coordinates to be converted to client coordinates.</param>
        /// <returns>Failed or succeed.</returns>
        [DllImport(DllName)]
        public static extern bool ScreenToClient(IntPtr hWnd, ref Point lpPoint);

        /// <summary>
        /// Gets cursor position on the screen.
        /// </summary>
        /// <param name="lpPoint">Point on the screen.</param>
        /// <returns>Failed or succeed.</returns>
        [DllImport(DllName)]
        public static extern bool GetCursorPos(out Point lpPoint);

        /// <summary>
        /// Gets handle to the window by specific cursor position.
        /// </summary>
        /// <param name="Point">Cursor position.</param>
        /// <returns>Handle to the window.</returns>
        [DllImport(DllName)]
        public static extern IntPtr WindowFromPoint(Point Point);

        /// <summary>
        /// Gets handle to an ancestor of the specified window.
        /// </summary>
        /// <param name="hwnd">Ptr to window.</param>
        /// <param name="gaFlags">GA flags.</param>
        /// <returns>Handle to the window.</returns>
        [DllImport(DllName)]
        public static extern IntPtr GetAncestor(IntPtr hwnd, GaFlags gaFlags);

        /// <summary>
        /// Iterates window to next.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <param name="uCmd">Command for GetWindow.</param>
        /// <returns>Ptr to next window.</returns>
        [DllImport(DllName)]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        /// <summary>
        /// Is window visible.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <returns>True for visible and false for invisible.</returns>
        [DllImport(DllName)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// Is window iconic.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <returns>True for iconic and false for not iconic.</returns>
        [DllImport(DllName)]
        public static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// Enumerates all top window from Win+Z list.
        /// </summary>
        /// <param name="lpEnumFunc">Callback for enum.</param>
        /// <param name="lParam">Parameter.</param>
        /// <returns>Succeed or failed.</returns>
        [DllImport(DllName)]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// Gets class name of the window.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <param name="lpClassName">Buffer for class name.</param>
        /// <param name="nMaxCount">Max number of character that buffer can accept.</param>
        /// <returns>Actual length of the class name.</returns>
        [DllImport(DllName)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// Finds specific window by window class and window name.
        /// </summary>
        /// <param name="lpClassName">Window class name.</param>
        /// <param name="lpWindowName">Window name.</param>
        /// <returns>Window ptr.</returns>
        [DllImport(DllName)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Gets window name by window ptr.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <param name="lpString">Buffer for window name.</param>
        /// <param name="nMaxCount">Max number of character that buffer can accept.</param>
        /// <returns>Actual length of the window name.</returns>
        [DllImport(DllName)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// Gets window name length by window ptr.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <returns>Actual length of the window name.</returns>
        [DllImport(DllName)]
        public static extern int GetWindowTextLength(IntPtr hWnd);
    }
}
