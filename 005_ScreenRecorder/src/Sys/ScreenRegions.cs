namespace ScreenRecorder.Sys
{
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using ScreenRecorder.Common;

    /// <summary>
    /// A fixed rectangle of the desktop, in screen coordinates. Its size is made even, as some
    /// encoders need even dimensions.
    /// </summary>
    public class FixRegion : IRegion
    {
        private readonly Rectangle r_bounds;

        public FixRegion(Rectangle bounds)
        {
            r_bounds = new Rectangle(bounds.Location, bounds.Size.Even());
        }

        public Rectangle GetBounds()
        {
            return r_bounds;
        }

        public ScreenInfo[] GetScreens()
        {
            var manager = ProviderFactory.CreateScreenManagerProvider().GetScreenManager();
            try
            {
                return manager.GetAllScreens().Where(p => p.Bounds.IntersectsWith(r_bounds)).ToArray();
            }
            finally
            {
                manager.TryDispose();
            }
        }
    }

    public class FixRegionProvider : IRegionProvider
    {
        private readonly Rectangle r_bounds;

        public FixRegionProvider(Rectangle bounds)
        {
            r_bounds = bounds;
        }

        public IRegion GetRegion()
        {
            return new FixRegion(r_bounds);
        }
    }

    /// <summary>
    /// One whole screen, by its index.
    /// </summary>
    public class FullScreenRegionProvider : IRegionProvider
    {
        private readonly int r_screenIndex;

        public FullScreenRegionProvider(int screenIndex)
        {
            r_screenIndex = screenIndex;
        }

        public IRegion GetRegion()
        {
            return new FixRegion(Screen.AllScreens[r_screenIndex].Bounds);
        }
    }

    /// <summary>
    /// The whole virtual desktop, all screens together.
    /// </summary>
    public class AllScreenRegionProvider : IRegionProvider
    {
        public IRegion GetRegion()
        {
            return new FixRegion(SystemInformation.VirtualScreen);
        }
    }
}
