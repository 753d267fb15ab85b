/*
 * Runs a modal desktop region picker and turns a confirmed rectangle into a fixed-region provider.
 * Open copies this object's brushes and tip content onto a new DesktopRegionSelector. It re-raises
 * that selector's SelectionRender events with this object as sender. RegionProvider and
 * SelectedBounds change only after a confirmed pick whose provider creation succeeds.
 */
namespace ScreenRecorder.Sys
{
    using ScreenRecorder.Common;
    using ScreenRecorder.Sys.Windows;
    using System;
    using Rectangle = System.Drawing.Rectangle;
    using System.Windows.Media;

    public class RegionSelector
    {
        /// <summary>
        /// An alpha of 187 out of 255 gives a mostly opaque black mask over the unselected desktop.
        /// </summary>
        public Brush MaskBrush { get; set; } = new SolidColorBrush(Color.FromArgb(187, 0, 0, 0));
        public Brush Stroke1 { get; set; } = Brushes.Red;
        public Brush Stroke2 { get; set; } = Brushes.White;

        public IRegionProvider RegionProvider { get; private set; }
        public Rectangle? SelectedBounds { get; private set; }
        public object TipContent { get; set; }
        public event EventHandler<SelectionRenderEventArgs> SelectionRender;

        private void OnSelectionRender(object sender, SelectionRenderEventArgs e)
        {
            SelectionRender?.Invoke(this, e);
        }

        public bool Open()
        {
            DesktopRegionSelector regionSelector = new DesktopRegionSelector();
            regionSelector.SelectionRender += OnSelectionRender;
            regionSelector.MaskBrush = MaskBrush;
            regionSelector.Stroke1 = Stroke1;
            regionSelector.Stroke2 = Stroke2;
            regionSelector.TipContent = TipContent;
            // ShowDialog returns a nullable bool, and only an explicit true counts as
            // confirmation; false or null returns false.
            if (regionSelector.ShowDialog() == true)
            {
                try
                {
                    RegionProvider = ProviderFactory.CreateFixRegionProvider(regionSelector.SelectedBounds.Value);
                }
                catch
                {
                    // When the factory throws, Open returns false and the earlier RegionProvider
                    // and SelectedBounds stay as they were.
                    return false;
                }
                SelectedBounds = regionSelector.SelectedBounds;
                return true;
            }

            return false;
        }
    }
}
