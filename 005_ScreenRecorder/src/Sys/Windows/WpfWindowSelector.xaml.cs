/*
 * Covers the whole virtual desktop with a still captured on load, then on each mouse move finds
 * the first listed window under the cursor and redraws the canvas, either through SelectionRender
 * handlers or with a default mask and outline. The window list is built once, after the capture,
 * leaving out this window itself. A left click over a window stores it in SelectedWindow and
 * closes the dialog with true. Escape closes it with false. Closing releases the screen manager
 * and the bitmap.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ScreenRecorder.Common;
using ScreenRecorder.Imaging;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using User32 = ScreenRecorder.Native.User32;

namespace ScreenRecorder.Sys.Windows
{
    /// <summary>
    /// Shows a still of the desktop and highlights the window under the cursor among the filtered
    /// windows; a left click returns it, Escape cancels.
    /// </summary>
    public partial class WpfWindowSelector : Window
    {
        public object TipContent { get; set; }
        /// <summary>
        /// Black with alpha 0xBB (187 of 255), so the desktop still shows through the dimming.
        /// </summary>
        public Brush MaskBrush { get; set; } = new SolidColorBrush(Color.FromArgb(0xBB, 0, 0, 0));
        public Brush Stroke1 { get; set; } = Brushes.Red;
        public Brush Stroke2 { get; set; } = Brushes.White;
        public double SelectedBoundsThickness { get; set; } = 2;

        /// <summary>
        /// Stays null unless a left click lands while a window is under the cursor, so a cancelled
        /// dialog leaves it null.
        /// </summary>
        public WindowInfo? SelectedWindow { get; private set; }

        public event EventHandler<SelectionRenderEventArgs> SelectionRender;

        IRegionProvider _screenRegionProvider;
        IScreenManager _screenManager;
        Rectangle _bounds;
        IntPtr _hWnd;
        WriteableBitmap _writeableBitmap;
        /// <summary>
        /// Empty until Window_Loaded fills it, so an earlier UpdateSelection finds no window.
        /// </summary>
        WindowInfo[] _windows = new WindowInfo[0];
        /// <summary>
        /// The window last drawn, compared so that moving within the same window does not redraw.
        /// </summary>
        WindowInfo? _curWindow;

        public WpfWindowSelector()
        {
            InitializeComponent();
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _screenRegionProvider = ProviderFactory.CreateAllScreenRegionProvider();
            var screenRegion = _screenRegionProvider.GetRegion();
            _bounds = screenRegion.GetBounds();
            screenRegion.TryDispose();
            _screenManager = ProviderFactory.CreateScreenManagerProvider().GetScreenManager();
            // EnsureHandle gives a handle before the window is shown, so it can be excluded from
            // the list and used to map screen rectangles.
            _hWnd = new WindowInteropHelper(this).EnsureHandle();
            // Manual placement makes Left and Top take effect; the virtual desktop's origin can be
            // negative when a screen lies left of or above the primary one.
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = _bounds.Left;
            Top = _bounds.Top;
            Width = _bounds.Width;
            Height = _bounds.Height;

            // The capture uses the same region provider, so the still matches the bounds the
            // window was sized to.
            var imageCapture = ProviderFactory.CreateGdiImageCaptureProvider(_screenRegionProvider, false).GetImageCapture();
            IImage image = null;
            try
            {
                image = imageCapture.Capture();
                // Passed by ref so the helper can create the bitmap or reuse the one it is given.
                ImageCopyHeper.RenderWriteableBitmap(image, ref _writeableBitmap);
                backImage.Source = _writeableBitmap;
            }
            finally
            {
                image.TryDispose();
                imageCapture.TryDispose();
            }

            // Listed once, top-most first, while the desktop is still as it was captured.
            var windowManager = ProviderFactory.CreateWindowManagerProvider().GetWindowManager();
            _windows = windowManager.EnumWindows().Where(p => p.Hwnd != _hWnd && WindowFilterData.WindowInfoFilter(p)).ToArray();
            windowManager.TryDispose();
            // Draws the initial highlight at once, without waiting for the first mouse move.
            UpdateSelection();
        }

        void UpdateSelection()
        {
            if (!User32.GetCursorPos(out Point p))
                return;

            // The cast to a nullable type makes FirstOrDefault give null, not a default struct,
            // when no window contains the cursor.
            var window = _windows.Where(w => w.Bounds.Contains(p)).Select(w => (WindowInfo?)w).FirstOrDefault();
            // An empty canvas forces a redraw even for the same window, as on the first call or
            // after a handler drew nothing.
            if (window == _curWindow && canvas.Children.Count > 0)
                return;

            _curWindow = window;
            // Both rectangles are mapped into this window's client coordinates, where the canvas
            // draws.
            var canvasBounds = _screenManager.ScreenToClientRectangle(_hWnd, _bounds);
            var canvasRect = new Rect(canvasBounds.X, canvasBounds.Y, canvasBounds.Width, canvasBounds.Height);
            var newSelectRect = default(Rect?);
            if (window != null)
            {
                var r = _screenManager.ScreenToClientRectangle(_hWnd, window.Value.Bounds);
                newSelectRect = new Rect(r.X, r.Y, r.Width, r.Height);
            }

            // No previous rectangle is ever passed; each redraw starts from a cleared canvas.
            OnSelectionRender(new SelectionRenderEventArgs(canvas, canvasRect, null, newSelectRect));
            // When something was drawn, the default path already dims the area outside the window,
            // so the full-screen mask is hidden; with nothing drawn, the mask dims the whole
            // still.
            maskGrid.Visibility = canvas.Children.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        void OnSelectionRender(SelectionRenderEventArgs e)
        {
            // Cleared before handlers run, so a handler that sets IsHandled draws on an empty
            // canvas.
            canvas.Children.Clear();

            SelectionRender?.Invoke(this, e);

            // With no window under the cursor the canvas stays empty, so the mask grid is shown.
            if (e.IsHandled || e.NewSelectedRect == null)
                return;

            var rect = e.NewSelectedRect.Value;
            // The mask dims everything outside the window; two dashed outlines alternate in colour.
            canvas.Children.Add(new System.Windows.Shapes.Path
            {
                Fill = MaskBrush,
                Data = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(e.CanvasRect), new RectangleGeometry(rect))
            });
            // Both outlines share one rectangle; the offset dash arrays put the colours' dashes in
            // different places along it.
            AddOutline(rect, Stroke1, new DoubleCollection { 0, 4, 4 });
            AddOutline(rect, Stroke2, new DoubleCollection { 4, 4, 0 });

            if (TipContent != null)
            {
                // Sized to the window's rectangle, so the tip content is laid out over the
                // highlighted window.
                var contentCtrl = new ContentControl { Width = rect.Width, Height = rect.Height, Content = TipContent };
                Canvas.SetLeft(contentCtrl, rect.Left);
                Canvas.SetTop(contentCtrl, rect.Top);
                canvas.Children.Add(contentCtrl);
            }
        }

        void AddOutline(Rect rect, Brush stroke, DoubleCollection dashArray)
        {
            var outline = new System.Windows.Shapes.Rectangle
            {
                Width = rect.Width,
                Height = rect.Height,
                Stroke = stroke,
                StrokeThickness = SelectedBoundsThickness,
                StrokeDashArray = dashArray
            };
            Canvas.SetLeft(outline, rect.Left);
            Canvas.SetTop(outline, rect.Top);
            canvas.Children.Add(outline);
        }

        void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Activating lets key events such as Escape reach this window.
            if (!IsActive) Activate();
            UpdateSelection();
        }

        void Window_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click with no window under the cursor is ignored and the dialog stays open.
            if (e.ChangedButton == MouseButton.Left && _curWindow != null)
            {
                SelectedWindow = _curWindow;
                // Setting DialogResult closes the window; this works only when it was shown with
                // ShowDialog.
                DialogResult = true;
            }
        }

        void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                DialogResult = false;
        }

        void Window_Closed(object sender, EventArgs e)
        {
            _screenManager.TryDispose();
            _writeableBitmap = null;
            backImage.Source = null;
            MemoryHelper.FreeMemory();
        }
    }
}
