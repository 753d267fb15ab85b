/*
 * Lists top-level windows and fills WindowInfo records with title, class name, client bounds,
 * outer bounds and visibility through Win32 calls. EnumWindows first gathers every handle in one
 * pass, then lazily yields one filled record per handle. A window that has closed in the meantime
 * still yields a record holding whatever the queries returned. The screen manager from the
 * provider maps client rectangles to screen coordinates, and Dispose releases it.
 */
namespace ScreenRecorder.Sys
{
    using System.Collections.Generic;
    using System;
    using ScreenRecorder;
    using ScreenRecorder.Common;
    using System.Drawing;
    using System.Text;
    using ScreenRecorder.Native;

    public class WindowManager : IWindowManager
    {
        private readonly IScreenManager r_screenManager = new ScreenManager();

        public WindowManager(IScreenManagerProvider screenManagerProvider)
        {
            // A null provider throws before any screen manager is requested.
            if (screenManagerProvider == null)
                throw new ArgumentNullException(nameof(screenManagerProvider));
            r_screenManager = screenManagerProvider.GetScreenManager();
        }

        public IEnumerable<WindowInfo> EnumWindows()
        {
            List<IntPtr> windowHwnds = new List<IntPtr>();
            User32.EnumWindows(
                    (hWnd, lParam) =>
                    {
                        // Returning true keeps Win32 enumeration going over every top-level
                        // window.
                        windowHwnds.Add(hWnd);
                        return true;
                    }, IntPtr.Zero);
            foreach (IntPtr hWnd in windowHwnds)
            {
                WindowInfo info = new WindowInfo { Hwnd = hWnd };
                // Passing by ref lets UpdateWindowInfo fill the record in place before it is
                // yielded.
                UpdateWindowInfo(ref info);
                yield return info;
            }
        }

        public bool UpdateWindowInfo(ref WindowInfo windowInfo)
        {
            // A zero handle returns false and leaves the record untouched.
            if (windowInfo.Hwnd == IntPtr.Zero)
                return false;
            IntPtr hwnd = windowInfo.Hwnd;
            windowInfo.Title = GetWindowTitle(hwnd);
            windowInfo.ClassName = GetWindowClassName(hwnd);

            // 获得窗口的客户区范围
            if (User32.GetClientRect(hwnd, out RECT clientRect))
            {
                // RECT stores edges, so width is Right minus Left; a client rect of (0, 0, 800,
                // 600) becomes an 800x600 rectangle before it is mapped to the screen.
                windowInfo.ClientBounds = r_screenManager.ClientToScreenRectangle(hwnd, new Rectangle(clientRect.Left, clientRect.Top, clientRect.Right - clientRect.Left, clientRect.Bottom - clientRect.Top));
            }
            // 获得窗口的逻辑范围
            if (User32.GetWindowRect(hwnd, out RECT windowRect))
            {
                // GetWindowRect already returns screen coordinates, so no mapping is needed here.
                windowInfo.Bounds = new Rectangle(windowRect.Left, windowRect.Top, windowRect.Right - windowRect.Left, windowRect.Bottom - windowRect.Top);
            }
            // Minimized windows count as not visible even when their visible flag is set.
            windowInfo.IsVisible = User32.IsWindowVisible(hwnd) && !User32.IsIconic(hwnd);

            // Returns true even when a bounds query failed; that field then keeps its earlier
            // value.
            return true;
        }

        private static string GetWindowClassName(IntPtr hWnd)
        {
            // Class names are read into a 256-character buffer, so longer names come back cut at
            // the buffer size.
            StringBuilder className = new StringBuilder(256);
            User32.GetClassName(hWnd, className, className.Capacity);
            return className.ToString();
        }

        private static string GetWindowTitle(IntPtr hWnd)
        {
            int length = User32.GetWindowTextLength(hWnd);
            // A zero length gives an empty title without a second Win32 call.
            if (length == 0)
                return string.Empty;

            // One extra character leaves room for the terminating null that GetWindowText writes.
            StringBuilder title = new StringBuilder(length + 1);
            User32.GetWindowText(hWnd, title, title.Capacity);
            return title.ToString();
        }

        public void Dispose()
        {
            r_screenManager?.TryDispose();
        }
    }
}
