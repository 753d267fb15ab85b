/*
 * Keeps a snapshot of the screens, reloaded whenever SystemEvents reports a display settings
 * change, and raises ScreenInfoChanged with the screens removed, added or resized. Lookups read
 * whichever snapshot is current, and the helpers convert points and rectangles between screen and
 * window client coordinates through native calls. Dispose unhooks the static SystemEvents handler;
 * until then that handler keeps the manager reachable.
 */
namespace ScreenRecorder.Sys
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using ScreenRecorder.Native;

    public class ScreenManager : IScreenManager, IDisposable
    {
        private ScreenInfo[] _screens;

        public event EventHandler<ScreenInfoChangedEventArgs> ScreenInfoChanged;

        public ScreenManager()
        {
            _screens = LoadScreens();
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        private static ScreenInfo[] LoadScreens()
        {
            // Each ScreenInfo gets its position in Screen.AllScreens as its index.
            return Screen.AllScreens.Select((screen, index) => new ScreenInfo(index, screen)).ToArray();
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Screens are matched by device name between the old and the new list.
            var oldScreens = _screens;
            // The field is swapped before comparing, so handlers of the event already see the new
            // list.
            var newScreens = _screens = LoadScreens();
            var removed = oldScreens.Where(o => !newScreens.Any(n => n.Name == o.Name)).ToArray();
            var added = newScreens.Where(n => !oldScreens.Any(o => o.Name == n.Name)).ToArray();
            // A screen kept under the same name but with new bounds is reported here, not as
            // removed and added.
            var boundsChanged = newScreens.Where(n => oldScreens.Any(o => o.Name == n.Name && o.Bounds != n.Bounds)).ToArray();
            // No event is raised when every name and bounds stay the same.
            if (removed.Length > 0 || added.Length > 0 || boundsChanged.Length > 0)
            {
                ScreenInfoChanged?.Invoke(this, new ScreenInfoChangedEventArgs(removed, added, boundsChanged));
            }
        }

        public IEnumerable<ScreenInfo> GetAllScreens()
        {
            return _screens;
        }

        public ScreenInfo GetScreen(int index)
        {
            // The index is a position in the current snapshot; an out-of-range index throws.
            return _screens[index];
        }

        public ScreenInfo GetScreenByMousePoint(Point point)
        {
            return _screens[MouseCursor.GetScreenIndexByMousePoint(point.X, point.Y)];
        }

        public ScreenInfo GetScreenByMousePoint()
        {
            return _screens[MouseCursor.GetScreenIndexByMousePoint()];
        }

        public ScreenInfo GetPrimaryScreen()
        {
            // Falls back to the first screen when none is marked primary.
            return _screens.FirstOrDefault(p => p.Primary) ?? _screens[0];
        }

        public Point ScreenToClientPoint(IntPtr hWnd, Point point)
        {
            User32.ScreenToClient(hWnd, ref point);
            return point;
        }

        public Point ClientToScreenPoint(IntPtr hWnd, Point point)
        {
            User32.ClientToScreen(hWnd, ref point);
            return point;
        }

        public Rectangle ScreenToClientRectangle(IntPtr hWnd, Rectangle rect)
        {
            // Only the location is converted; the size is kept as it is.
            return new Rectangle(ScreenToClientPoint(hWnd, rect.Location), rect.Size);
        }

        public Rectangle ClientToScreenRectangle(IntPtr hWnd, Rectangle rect)
        {
            return new Rectangle(ClientToScreenPoint(hWnd, rect.Location), rect.Size);
        }

        public void Dispose()
        {
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }
    }

    public class ScreenManagerProvider : IScreenManagerProvider
    {
        public IScreenManager GetScreenManager()
        {
            return new ScreenManager();
        }
    }
}
