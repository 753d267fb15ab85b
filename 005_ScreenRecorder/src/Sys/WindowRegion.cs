/*
 * Tracks a window's client area in screen coordinates for capture, with the size fixed after
 * construction. The constructor reads the client rectangle with LockSize off so width and height
 * are captured, then turns LockSize on. After that, GetBounds calls refresh only the position. The
 * constructor also takes one snapshot of all screens, and GetScreens filters that snapshot against
 * the bounds from the last GetBounds call.
 */
namespace ScreenRecorder.Sys
{
    using System;
    using System.Linq;

using System.Drawing;
    using ScreenRecorder.Common;
    using ScreenRecorder.Native;

    public class WindowRegion : IRegion
    {
        private IntPtr _hwnd;
        private int _x;
        private int _y;
        private int _width;
        private int _height;
        private ScreenInfo[] _screens;
        private Rectangle _bounds;

        public bool LockSize { get; set; } = true;

        public WindowRegion(IntPtr hwnd)
        {
            this._hwnd = hwnd;
            LockSize = false;
            // Reads the size once here; every later call keeps the width and height from this
            // moment.
            GetBounds();
            LockSize = true;

            var manager = ProviderFactory.CreateScreenManagerProvider().GetScreenManager();
            this._screens = manager.GetAllScreens().ToArray();
            manager.TryDispose();
        }

        private void ClientPointToScreen()
        {
            var topLeft = new Point(_x, _y);
            User32.ClientToScreen(_hwnd, ref topLeft);
            // With the size locked only the top-left corner is mapped, so the region follows the
            // window but keeps its original size.
            if(!LockSize)
            {
                // Mapping the bottom-right corner too gives the size in screen pixels.
                var bottomRight = new Point(_x + _width, _y + _height);
                User32.ClientToScreen(_hwnd, ref bottomRight);
                this._width = bottomRight.X - topLeft.X;
                this._height = bottomRight.Y - topLeft.Y;
            }
            this._x = topLeft.X;
            this._y = topLeft.Y;
        }

        public Rectangle GetBounds()
        {
            // If GetClientRect fails, the last stored position and size are reused.
            if(User32.GetClientRect(_hwnd, out var rc))
            {
                // GetClientRect reports Left and Top as 0, so the mapped corner is the client
                // origin on screen.
                this._x = rc.Left;
                this._y = rc.Top;
                if(!LockSize)
                {
                    this._width = rc.Right - rc.Left;
                    this._height = rc.Bottom - rc.Top;
                }
                ClientPointToScreen();
            }

            _bounds =  new Rectangle(new Point(_x, _y), new Size(_width, _height).Even());
            return _bounds;            
        }

        public ScreenInfo[] GetScreens()
        {
            // Only screens that overlap the latest stored bounds are returned; these go stale if
            // the window moves and GetBounds is not called again.
            return _screens.Where(p => p.Bounds.IntersectsWith(_bounds)).ToArray();
        }        
    }
}
