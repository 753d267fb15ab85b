/*
 * Keeps visible windows whose class names do not mark them as desktop, shell or taskbar windows.
 */
using System;
using System.Linq;

namespace ScreenRecorder.Sys.Windows
{
    public static class WindowFilterData
    {
        public static bool WindowInfoFilter(WindowInfo p)
        {
            var keep = p.IsVisible && !s_r_ignoreClassNames.Contains(p.ClassName, StringComparer.OrdinalIgnoreCase);
            if (keep)
            {
                // These prefix and suffix checks are case-sensitive, unlike the list lookup.
                keep = !p.ClassName.StartsWith("Shell_") && !p.ClassName.EndsWith("TrayWnd");
            }

            return keep;
        }

        static readonly string[] s_r_ignoreClassNames = { "Progman", "WorkerW", "Shell_TrayWnd", "Windows.UI.Core.CoreWindow" };
    }
}
