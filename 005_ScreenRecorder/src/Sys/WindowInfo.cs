/*
 * Holds one window's handle, title, class, outer and client rectangles and visibility; equality
 * and hashing use only the handle.
 */
using System;
using System.Drawing;

namespace ScreenRecorder.Sys
{
    public struct WindowInfo
    {
        public IntPtr Hwnd;
        public string Title;
        public string ClassName;
        public Rectangle Bounds;
        public Rectangle ClientBounds;
        public bool IsVisible;

        /// <summary>
        /// Compares every field, so a moved or retitled window that is still equal under == reports
        /// a change here.
        /// </summary>
        public bool HasDifferent(WindowInfo other)
        {
            return Hwnd != other.Hwnd ||
                Title != other.Title || ClassName != other.ClassName ||
                Bounds != other.Bounds || ClientBounds != other.ClientBounds ||
                IsVisible != other.IsVisible;
        }

        public override int GetHashCode()
        {
            return Hwnd.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is WindowInfo other ? Hwnd == other.Hwnd : false;
        }

        public static bool operator ==(WindowInfo left, WindowInfo right)
        {
            return left.Hwnd == right.Hwnd;
        }

        public static bool operator !=(WindowInfo left, WindowInfo right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            // Shows the handle, then x, y, width and height of Bounds and of ClientBounds; title,
            // class and visibility are left out.
            return $"{Hwnd}=({Bounds.X},{Bounds.Y},{Bounds.Width},{Bounds.Height}) ({ClientBounds.X},{ClientBounds.Y},{ClientBounds.Width},{ClientBounds.Height})";
        }
    }
}
