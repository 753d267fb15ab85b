/*
 * Shows a dashed two-colour outline on a canvas that fills this window, plus tip content that is
 * visible only while the cursor is over the window. SetBounds places and sizes the window, and
 * Window_SizeChanged then redraws the outline to the new canvas size through OnSelectionRender,
 * where SelectionRender handlers may draw instead. After load a timer polls the cursor about 24
 * times a second to toggle the tip; closing stops it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Point = System.Drawing.Point;
using MemoryHelper = ScreenRecorder.Common.MemoryHelper;
using User32 = ScreenRecorder.Native.User32;
using Rectangle = System.Drawing.Rectangle;
using System.Windows.Interop;
using ScreenRecorder.Common;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ScreenRecorder.Sys.Windows
{
    /// <summary>
    /// SelectedBounds.xaml 的交互逻辑
    /// </summary>
    public partial class SelectedBounds : Window
    {
        public object TipContent { get => tipContent.Content; set => tipContent.Content = value; }

        public Brush Stroke1 { get; set; } = Brushes.Red;
        public Brush Stroke2 { get; set; } = Brushes.White;
        public double SelectedBoundsThickness { get; set; } = 2;

        DispatcherTimer _checkMouseTimer;
        IntPtr _hWnd;
        IScreenManager _screenManager;

        public SelectedBounds()
        {
            InitializeComponent();
        }

        void CheckMouseTimer_Tick(object sender, EventArgs e)
        {
            if (User32.GetCursorPos(out Point p))
            {
                // The window's own client area is converted to screen pixels to compare with
                // GetCursorPos; Width and Height are truncated to int.
                var realScreenBounds = _screenManager.ClientToScreenRectangle(_hWnd, new Rectangle(0, 0, (int)Width, (int)Height));
                if (realScreenBounds.Contains(p))
                    tipContent.Visibility = Visibility.Visible;
                else tipContent.Visibility = Visibility.Collapsed;
            }
        }

        public event EventHandler<SelectionRenderEventArgs> SelectionRender;
        void OnSelectionRender(SelectionRenderEventArgs e)
        {
            canvas.Children.Clear();

            SelectionRender?.Invoke(this, e);

            if (e.IsHandled)
                return;

            if (e.NewSelectedRect == null) return;

            // The only caller passes null for the old rectangle and the canvas rectangle as the
            // new one, so the outline traces the canvas edge.
            var selectedRect = e.OldSelectedRect == null ? e.NewSelectedRect.Value : e.OldSelectedRect.Value;

            var thickness = SelectedBoundsThickness;
            var outline1 = new System.Windows.Shapes.Rectangle()
            {
                Width = selectedRect.Width,
                Height = selectedRect.Height,
                Stroke = Stroke1,
                StrokeThickness = thickness,
                StrokeDashArray = new DoubleCollection { 0, 4, 4 }
            };
            var outline2 = new System.Windows.Shapes.Rectangle()
            {
                Width = selectedRect.Width,
                Height = selectedRect.Height,
                Stroke = Stroke2,
                StrokeThickness = thickness,
                StrokeDashArray = new DoubleCollection { 4, 4, 0 }
            };

            Canvas.SetLeft(outline1, selectedRect.Left);
            Canvas.SetTop(outline1, selectedRect.Top);
            Canvas.SetLeft(outline2, selectedRect.Left);
            Canvas.SetTop(outline2, selectedRect.Top);

            canvas.Children.Add(outline1);
            canvas.Children.Add(outline2);
        }
        void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var canvasRect = new Rect(canvas.RenderSize);
            // Runs on every resize, including the ones SetBounds causes.
            OnSelectionRender(new SelectionRenderEventArgs(canvas, canvasRect, null, canvasRect));
        }

        /// <summary>
        /// inflate grows the window outward on every side: bounds (100,100,200,150) with inflate 2
        /// give Left 98, Top 98, Width 204, Height 154.
        /// </summary>
        public void SetBounds(Rect bounds, double inflate = 0)
        {
            Left = bounds.Left - inflate;
            Top = bounds.Top - inflate;
            Width = bounds.Width + inflate * 2;
            Height = bounds.Height + inflate * 2;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _screenManager = ProviderFactory.CreateScreenManagerProvider().GetScreenManager();
            _hWnd = new WindowInteropHelper(this).EnsureHandle();

            _checkMouseTimer = new DispatcherTimer();
            // 1000/24 ms is about 41.7 ms between checks.
            _checkMouseTimer.Interval = TimeSpan.FromMilliseconds(1000d / 24);
            _checkMouseTimer.Tick += CheckMouseTimer_Tick;
            _checkMouseTimer.Start();
        }
        void Window_Closed(object sender, EventArgs e)
        {
            _screenManager.TryDispose();
            // Stopping the timer keeps Tick from running after the window has closed.
            _checkMouseTimer.Stop();

            MemoryHelper.FreeMemory();
        }
    }
}
