/*
 * Runs a modal window picker and turns a confirmed window into a window-region provider for its
 * handle. Open copies this object's brushes and tip content onto a new WpfWindowSelector. It
 * re-raises that selector's SelectionRender events with this object as sender. RegionProvider and
 * SelectedWindow are set only when the dialog returns true and provider creation succeeds.
 */
namespace ScreenRecorder.Sys
{
    using ScreenRecorder.Common;
    using ScreenRecorder.Sys.Windows;
    using System;
    using System.Windows.Media;

    public class WindowSelector
    {
        public Brush MaskBrush { get; set; } = new SolidColorBrush(Color.FromArgb(187, 0, 0, 0));
        public Brush Stroke1 { get; set; } = Brushes.Red;
        public Brush Stroke2 { get; set; } = Brushes.White;

        public IRegionProvider RegionProvider { get; private set; }
        public WindowInfo? SelectedWindow { get; private set; }
        public object TipContent { get; set; }
        public event EventHandler<SelectionRenderEventArgs> SelectionRender;

        private void OnSelectionRender(object sender, SelectionRenderEventArgs e)
        {
            SelectionRender?.Invoke(this, e);
        }

        public bool Open()
        {
            WpfWindowSelector wpfWindowSelector = new WpfWindowSelector();
            wpfWindowSelector.SelectionRender += OnSelectionRender;
            wpfWindowSelector.MaskBrush = MaskBrush;
            wpfWindowSelector.Stroke1 = Stroke1;
            wpfWindowSelector.Stroke2 = Stroke2;
            wpfWindowSelector.TipContent = TipContent;
            // Only an explicit true from the nullable result counts as confirmation.
            if (wpfWindowSelector.ShowDialog() == true)
            {
                try
                {
                    // Value throws when no window was chosen; the catch below turns that, or any
                    // failure in the factory, into a false result.
                    RegionProvider = ProviderFactory.CreateWindowRegionProvider(wpfWindowSelector.SelectedWindow.Value.Hwnd);
                }
                catch
                {
                    // A failed provider creation keeps the earlier RegionProvider and
                    // SelectedWindow.
                    return false;
                }
                SelectedWindow = wpfWindowSelector.SelectedWindow;
                return true;
            }
            return false;
        }
    }
}
