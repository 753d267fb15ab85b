/*
 * Paints the live mouse cursor onto a captured frame and finds which monitor holds a screen point.
 * The Bitmap overload wraps the image in a Graphics object and hands off to the Graphics overload.
 * That overload reads the cursor position and skips drawing when the cursor is outside the
 * captured area. Otherwise it asks Win32 for the cursor handle and draws its icon, shifted by the
 * area's origin.
 */
namespace ScreenRecorder.Sys
{
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using ScreenRecorder.Native;

    public static class MouseCursor
    {
        public static void Draw(Bitmap bitmap, Rectangle backgroundBounds)
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                Draw(g, backgroundBounds);
            }
        }

        public static void Draw(Graphics g, Rectangle backgroundBounds)
        {
            var pos = System.Windows.Forms.Cursor.Position;
            if (!backgroundBounds.Contains(pos))
                return;
            var cursorInfo = new CursorInfo();
            // GetCursorInfo requires cbSize to be set to the struct size before the call.
            cursorInfo.cbSize = Marshal.SizeOf(cursorInfo);
            if (User32.GetCursorInfo(ref cursorInfo))
            {
                // The flags are compared for equality, so the icon is drawn only when the value is
                // exactly CURSOR_SHOWING.
                if (cursorInfo.flags == CursorFlags.CURSOR_SHOWING)
                {
                    using (var icon = Icon.FromHandle(cursorInfo.hCursor))
                    {
                        // Example: a cursor at (1500, 300) with bounds starting at (1280, 0) is
                        // drawn at (220, 300) in the frame.
                        g.DrawIcon(icon, new Rectangle(pos.X - backgroundBounds.X, pos.Y - backgroundBounds.Y, icon.Width, icon.Height));
                    }
                }
            }
        }

        public static int GetScreenIndexByMousePoint()
        {
            var pos = System.Windows.Forms.Cursor.Position;
            return GetScreenIndexByMousePoint(pos.X, pos.Y);
        }

        public static int GetScreenIndexByMousePoint(int x, int y)
        {
            var screens = Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                if (screens[i].Bounds.Contains(x, y))
                {
                    return i;
                }
            }
            // A point that lies on no screen falls back to index 0.
            return 0;
        }
    }
}
