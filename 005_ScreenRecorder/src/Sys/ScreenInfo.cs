/*
 * Holds a snapshot of one monitor's device name, bounds and primary flag, tagged with its
 * zero-based position; No is the one-based form, so index 0 reads as No 1.
 */
namespace ScreenRecorder.Sys
{
    using System.Drawing;
    using System.Windows.Forms;

    public class ScreenInfo
    {
        public int No => Index + 1;
        public int Index { get; }
        public string Name { get; }
        public Rectangle Bounds { get; }
        public bool Primary { get; }

        public ScreenInfo(int index, Screen screen)
        {
            Index = index;
            Name = screen.DeviceName;
            Bounds = screen.Bounds;
            Primary = screen.Primary;
        }
    }
}
