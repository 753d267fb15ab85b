/*
 * Shows one border window around a given rectangle and keeps at most one open at a time. Show
 * closes any existing window first, then creates a new one, copies the stroke brushes and tip
 * content onto it, and relays its SelectionRender events. The field is cleared either by Close or
 * by the window's Closed event, so IsShow turns false however the window goes away.
 */
namespace ScreenRecorder.Sys
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using ScreenRecorder.Sys.Windows;

    public class SelectedBorder
    {
        private SelectedBounds _win;
        public Brush Stroke1 { get; set; } = Brushes.Red;
        public Brush Stroke2 { get; set; } = Brushes.White;
        public object TipContent { get; set; }
        public bool IsShow => _win != null;
        public event EventHandler<SelectionRenderEventArgs> SelectionRender;

        private void OnSelectionRender(object sender, SelectionRenderEventArgs e)
        {
            SelectionRender?.Invoke(this, e);
        }

        public void Show(Rect bounds, double inflate = 0)
        {
            // Closing first means a repeated Show replaces the border instead of stacking a second
            // window.
            Close();
            _win = new SelectedBounds();
            _win.SelectionRender += OnSelectionRender;
            _win.Stroke1 = Stroke1;
            _win.Stroke2 = Stroke2;
            _win.TipContent = TipContent;
            _win.SetBounds(bounds, inflate);
            // Clears the field when the window is closed by some path other than Close.
            _win.Closed += (s, e) => { _win = null; };
            _win.Show();
        }

        public void SetBounds(Rect bounds, double inflate = 0)
        {
            // Calls made while no border is shown are ignored.
            if (_win != null)
                _win.SetBounds(bounds, inflate);
        }

        public void Close()
        {
            if (_win == null)
                return;
            _win.Close();
            _win = null;
        }
    }
}
