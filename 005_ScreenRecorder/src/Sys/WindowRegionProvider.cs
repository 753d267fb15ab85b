/*
 * Holds one window handle and builds a new WindowRegion for it on every GetRegion call, so each
 * region reads the client size and screen list afresh when it is created.
 */
namespace ScreenRecorder.Sys
{
    using System;

    public class WindowRegionProvider : IRegionProvider
    {
        private IntPtr _hwnd;

        public WindowRegionProvider(IntPtr hwnd)
        {
            this._hwnd = hwnd;
        }

        public IRegion GetRegion()
        {
            return new WindowRegion(_hwnd);
        }
    }
}
