/*
 * Event data holding three arrays of screen snapshots: screens removed, screens added, and screens
 * whose bounds changed. The arrays are stored exactly as passed, with no copy and no null check.
 */
namespace ScreenRecorder.Sys
{
    using System;

    public class ScreenInfoChangedEventArgs : EventArgs
    {
        public ScreenInfo[] RemovedScreens { get; }
        public ScreenInfo[] NewScreens { get; }
        public ScreenInfo[] BoundsChangedScreens { get; }

        public ScreenInfoChangedEventArgs(ScreenInfo[] removedScreens, ScreenInfo[] newScreens, ScreenInfo[] boundsChangedScreens)
        {
            RemovedScreens = removedScreens;
            NewScreens = newScreens;
            BoundsChangedScreens = boundsChangedScreens;
        }
    }
}
