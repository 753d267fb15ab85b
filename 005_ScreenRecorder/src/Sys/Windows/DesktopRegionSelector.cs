/*
 * Lets the user pick a rectangle on a frozen snapshot of the whole desktop. On load the window is
 * stretched over the union of all screens, and a GDI capture of that area is painted behind a
 * canvas. A left press records the cursor, the committed selection and a mode from
 * GetMouseMoveType. While the button is held, that mode decides whether the drag draws a new
 * rectangle, moves the selection or resizes an edge or corner, and every redraw goes through
 * OnSelectionRender, where SelectionRender handlers may draw instead. Rectangles are kept in
 * screen pixels from GetCursorPos and converted to client coordinates only for drawing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Point = System.Drawing.Point;
using MemoryHelper = ScreenRecorder.Common.MemoryHelper;
using User32 = ScreenRecorder.Native.User32;
using Rectangle = System.Drawing.Rectangle;
using ScreenRecorder.Common;
using System.Windows.Interop;
using System.Windows.Input;
using ScreenRecorder.Imaging;
using System.Windows.Media.Imaging;
using Control = System.Windows.Controls.Control;

namespace ScreenRecorder.Sys.Windows
{
    /// <summary>
    /// DesktopRegionSelector.xaml 的交互逻辑
    /// </summary>
    public partial class DesktopRegionSelector : Window
    {
        /// <summary>
        /// When not null, it is placed in a ContentControl that has the same size and position as
        /// the selection on each default redraw.
        /// </summary>
        public object TipContent { get; set; }

        IRegionProvider _screenRegionProvider;
        IRegion _screenRegion;
        IScreenManager _screenManager;
        /// <summary>
        /// Union of all screens in screen pixels, set on load; it limits moving and resizing and
        /// gives the canvas rectangle for the mask.
        /// </summary>
        Rectangle _bounds;
        /// <summary>
        /// Handle of this window, created in Window_Loaded; every coordinate conversion uses it and
        /// WindowInfoFilter excludes it.
        /// </summary>
        IntPtr _hWnd;
        WriteableBitmap _writeableBitmap;
        /// <summary>
        /// Screen position of the left press; null when no press is in progress, which stops every
        /// drag path from drawing.
        /// </summary>
        Point? _startPoint;

        Rectangle? _lastSelectRectangle;
        /// <summary>
        /// Latest rectangle produced by a drag, in screen pixels and not yet checked; SelectBounds
        /// copies it into _selectedRectangle only if it reaches the minimum size.
        /// </summary>
        Rectangle? _curSelectRectangle;
        /// <summary>
        /// Committed selection in screen pixels, exposed as SelectedBounds and used for all hover
        /// hit-testing.
        /// </summary>
        Rectangle? _selectedRectangle;

        /// <summary>
        /// Copy of the committed selection at press time; moves and resizes add the total cursor
        /// offset since the press to it, so per-move deltas never pile up.
        /// </summary>
        Rectangle? _startRectangle;
        /// <summary>
        /// Chosen at press time and fixed for the whole drag, even when the cursor leaves the zone
        /// that chose it; reset to None on release.
        /// </summary>
        DesktopRegionMouseMoveType _mouseMoveType;

        public DesktopRegionSelector()
        {
            InitializeComponent();
        }

        bool WindowInfoFilter(WindowInfo p)
        {
            // The overlay covers every screen, so its own handle is dropped before the shared
            // class-name rules run.
            if (p.Hwnd == _hWnd) return false;

            return WindowFilterData.WindowInfoFilter(p);
        }
        void CaptureDesktop()
        {
            // Uses the same all-screen region provider that sets _bounds, so the snapshot lines up
            // with the window.
            var imageCapture = ProviderFactory.CreateGdiImageCaptureProvider(_screenRegionProvider, false).GetImageCapture();
            IImage resImage = null;
            try
            {
                resImage = imageCapture.Capture();
                // The bitmap field is passed by ref so the helper can keep or replace it; the
                // check below re-binds backImage only when the reference changed.
                ImageCopyHeper.RenderWriteableBitmap(resImage, ref _writeableBitmap);

                if (backImage.Source != _writeableBitmap)
                {
                    backImage.Source = _writeableBitmap;
                }
            }
            finally
            {
                // Runs even when capturing or copying throws; the null checks cover a throw before
                // resImage was assigned.
                if (resImage != null) resImage.TryDispose();
                if (imageCapture != null) imageCapture.TryDispose();
            }

            MemoryHelper.FreeMemory();
        }

        public event EventHandler<SelectionRenderEventArgs> SelectionRender;
        void OnSelectionRender(SelectionRenderEventArgs e)
        {
            // Cleared before the event so handlers and the default drawing both start from an
            // empty canvas; a handler that sets IsHandled replaces the default drawing entirely.
            canvas.Children.Clear();

            SelectionRender?.Invoke(this, e);

            if (e.IsHandled)
                return;

            // With no selection nothing is drawn, and the parameterless overload then shows
            // maskGrid.
            if (e.NewSelectedRect == null) return;

            var path = new System.Windows.Shapes.Path();
            path.Fill = MaskBrush;
            var canvasRect = e.CanvasRect;
            // Every call in this class passes null for the old rectangle, so the new one is drawn.
            var selectedRect = e.OldSelectedRect == null ? e.NewSelectedRect.Value : e.OldSelectedRect.Value;
            var geometry = new CombinedGeometry();
            // Exclude subtracts the selection from the whole canvas, leaving a filled frame with a
            // clear hole over the selection.
            geometry.GeometryCombineMode = GeometryCombineMode.Exclude;
            geometry.Geometry1 = new RectangleGeometry(canvasRect);
            geometry.Geometry2 = new RectangleGeometry(selectedRect);
            path.Data = geometry;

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

            canvas.Children.Add(path);
            canvas.Children.Add(outline1);
            canvas.Children.Add(outline2);

            if (TipContent != null)
            {
                var contentCtrl = new ContentControl();
                contentCtrl.Width = selectedRect.Width;
                contentCtrl.Height = selectedRect.Height;
                contentCtrl.Content = TipContent;
                Canvas.SetLeft(contentCtrl, selectedRect.Left);
                Canvas.SetTop(contentCtrl, selectedRect.Top);

                canvas.Children.Add(contentCtrl);
            }
        }

        /// <summary>
        /// Redraws for a new selection spanning the press point and the cursor, normalized so any
        /// drag direction works: press (100,50) and cursor (40,80) give X 40, Y 50, width 60,
        /// height 30.
        /// </summary>
        void OnSelectionRender()
        {
            // Converts the screen-pixel union into this window's client coordinates; each
            // rectangle drawn on the canvas goes through the same conversion.
            var realScreenBounds = _screenManager.ScreenToClientRectangle(_hWnd, _bounds);
            var canvasRect = new Rect(realScreenBounds.X, realScreenBounds.Y, realScreenBounds.Width, realScreenBounds.Height);
            var newSelectRect = default(Rect?);
            if (User32.GetCursorPos(out Point p) && _startPoint != null)
            {
                var startPoint = _startPoint.Value;
                var x = Math.Min(startPoint.X, p.X);
                var y = Math.Min(startPoint.Y, p.Y);

                var rect = new Rectangle(x, y, Math.Abs(p.X - startPoint.X), Math.Abs(p.Y - startPoint.Y));
                // A drag along one axis only gives zero width or height; that clears the candidate
                // and draws no selection.
                if (rect.Width > 0 && rect.Height > 0)
                {
                    _curSelectRectangle = rect;
                    var selectedRealRect = _screenManager.ScreenToClientRectangle(_hWnd, _curSelectRectangle.Value);
                    newSelectRect = new Rect(selectedRealRect.X, selectedRealRect.Y, selectedRealRect.Width, selectedRealRect.Height);
                }
                else _curSelectRectangle = null;
            }

            OnSelectionRender(new SelectionRenderEventArgs(canvas, canvasRect, null, newSelectRect));
            // maskGrid is visible only while the canvas is empty, which includes a handler that
            // handled the event without adding anything.
            maskGrid.Visibility = canvas.Children.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>
        /// Used when a new drag is rejected as too small; it returns to the no-selection look.
        /// </summary>
        void ClearCanvas()
        {
            canvas.Children.Clear();
            maskGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shifts the press-time selection by the total cursor offset; without a press point or a
        /// press-time selection nothing is redrawn.
        /// </summary>
        void MoveSelectedBounds()
        {
            var realScreenBounds = _screenManager.ScreenToClientRectangle(_hWnd, _bounds);
            var canvasRect = new Rect(realScreenBounds.X, realScreenBounds.Y, realScreenBounds.Width, realScreenBounds.Height);
            var newSelectRect = default(Rect?);
            if (User32.GetCursorPos(out Point p) && _startPoint != null && _startRectangle != null)
            {
                var offsetX = p.X - _startPoint.Value.X;
                var offsetY = p.Y - _startPoint.Value.Y;
                var startRect = _startRectangle.Value;

                var rect = new Rectangle(startRect.X + offsetX, startRect.Y + offsetY, startRect.Width, startRect.Height);

                // Clamping keeps the size fixed and only shifts the position, so a moved selection
                // slides along the edge instead of shrinking. All limits come from _bounds, whose
                // origin is negative when a monitor lies left of or above the primary one.
                if (rect.X < _bounds.X) rect.X = _bounds.X;
                // For example, with _bounds spanning X -1920 to 1920, a 200-wide rectangle dragged
                // to X 1800 would end at 2000, so X becomes 1720.
                if (rect.Right > _bounds.Right) rect.X = _bounds.Right - rect.Width;

                if (rect.Y < _bounds.Y) rect.Y = _bounds.Y;
                if (rect.Bottom > _bounds.Bottom) rect.Y = _bounds.Bottom - rect.Height;

                _curSelectRectangle = rect;
                var selectedRealRect = _screenManager.ScreenToClientRectangle(_hWnd, _curSelectRectangle.Value);
                newSelectRect = new Rect(selectedRealRect.X, selectedRealRect.Y, selectedRealRect.Width, selectedRealRect.Height);
                OnSelectionRender(new SelectionRenderEventArgs(canvas, canvasRect, null, newSelectRect));
            }
        }
        /// <summary>
        /// Moves only the edges named by the mode by the cursor offset since the press, keeping the
        /// opposite edges where they were: ResizeLeft on (100,100,200,150) with the cursor 50 px
        /// right of the press gives X 150 and width 150.
        /// </summary>
        void ResizeSelectedBounds()
        {
            var realScreenBounds = _screenManager.ScreenToClientRectangle(_hWnd, _bounds);
            var canvasRect = new Rect(realScreenBounds.X, realScreenBounds.Y, realScreenBounds.Width, realScreenBounds.Height);
            var newSelectRect = default(Rect?);

            if (User32.GetCursorPos(out Point p) && _startPoint != null && _startRectangle != null)
            {
                var offsetX = p.X - _startPoint.Value.X;
                var offsetY = p.Y - _startPoint.Value.Y;
                var startRect = _startRectangle.Value;

                var rect = Rectangle.Empty;

                switch (_mouseMoveType)
                {
                    case DesktopRegionMouseMoveType.ResizeLeft:
                        rect = new Rectangle(startRect.X + offsetX, startRect.Y, startRect.Width - offsetX, startRect.Height);
                        break;
                    case DesktopRegionMouseMoveType.ResizeRight:
                        rect = new Rectangle(startRect.X, startRect.Y, startRect.Width + offsetX, startRect.Height);
                        break;
                    case DesktopRegionMouseMoveType.ResizeTop:
                        rect = new Rectangle(startRect.X, startRect.Y + offsetY, startRect.Width, startRect.Height - offsetY);
                        break;
                    case DesktopRegionMouseMoveType.ResizeBottom:
                        rect = new Rectangle(startRect.X, startRect.Y, startRect.Width, startRect.Height + offsetY);
                        break;
                    case DesktopRegionMouseMoveType.ResizeLeftTop:
                        rect = new Rectangle(startRect.X + offsetX, startRect.Y + offsetY, startRect.Width - offsetX, startRect.Height - offsetY);
                        break;
                    case DesktopRegionMouseMoveType.ResizeRightBottom:
                        rect = new Rectangle(startRect.X, startRect.Y, startRect.Width + offsetX, startRect.Height + offsetY);
                        break;
                    case DesktopRegionMouseMoveType.ResizeRightTop:
                        rect = new Rectangle(startRect.X, startRect.Y + offsetY, startRect.Width + offsetX, startRect.Height - offsetY);
                        break;
                    case DesktopRegionMouseMoveType.ResizeLeftBottom:
                        rect = new Rectangle(startRect.X + offsetX, startRect.Y, startRect.Width - offsetX, startRect.Height + offsetY);
                        break;
                    default:
                        // Move, select and None modes leave the selection and canvas untouched.
                        return;
                }

                // An edge dragged past _bounds stops at it and the opposite edge stays put. This
                // comes before the minimum size is applied, so enforcing the minimum can push a
                // rectangle on the right or bottom edge past _bounds.
                if (rect.X < _bounds.X) { rect.Width -= _bounds.X - rect.X; rect.X = _bounds.X; }
                if (rect.Right > _bounds.Right) rect.Width = _bounds.Right - rect.X;

                if (rect.Y < _bounds.Y) { rect.Height -= _bounds.Y - rect.Y; rect.Y = _bounds.Y; }
                if (rect.Bottom > _bounds.Bottom) rect.Height = _bounds.Bottom - rect.Y;

                // Also catches an edge dragged past the opposite one: ResizeLeft on the same start
                // with offset 250 gives X 350 and width -50, which is raised to 64 at X 350; the
                // double minimum is truncated to int.
                if (rect.Width < MinBoundsWidth) rect.Width = (int)MinBoundsWidth;
                if (rect.Height < MinBoundsHeight) rect.Height = (int)MinBoundsHeight;

                _curSelectRectangle = rect;
                var selectedRealRect = _screenManager.ScreenToClientRectangle(_hWnd, _curSelectRectangle.Value);
                newSelectRect = new Rect(selectedRealRect.X, selectedRealRect.Y, selectedRealRect.Width, selectedRealRect.Height);
                OnSelectionRender(new SelectionRenderEventArgs(canvas, canvasRect, null, newSelectRect));
            }
        }

        /// <summary>
        /// True only when a committed selection exists and the cursor is inside it; Contains
        /// excludes the right and bottom lines.
        /// </summary>
        bool IsMouseInSelectedBounds()
        {
            if (_selectedRectangle != null
                && User32.GetCursorPos(out Point p)
                && _selectedRectangle.Value.Contains(p))
                return true;

            return false;
        }
        /// <summary>
        /// With thickness 2 the grab zone is 4: selection (100,100,200,100) gives an inner move
        /// rectangle (102,102,192,92) and an outer resize rectangle (98,98,208,108). Inside the
        /// inner one means move; in the band between them, corners are tested before sides;
        /// anywhere else, or with no selection, a new selection starts.
        /// </summary>
        DesktopRegionMouseMoveType GetMouseMoveType()
        {
            if (_selectedRectangle != null && User32.GetCursorPos(out Point p))
            {
                var selectedBounds = _selectedRectangle.Value;
                var grabZone = (int)SelectedBoundsThickness * 2;
                var thickness = (int)SelectedBoundsThickness;

                var selectedMoveRect = selectedBounds;
                // A side shorter than the grab zone makes the inner rectangle negative on that
                // axis, so no move zone exists then.
                var offsetX = (selectedMoveRect.Width > grabZone ? grabZone : selectedMoveRect.Width);
                var offsetY = (selectedMoveRect.Height > grabZone ? grabZone : selectedMoveRect.Height);

                selectedMoveRect.Offset(-thickness, -thickness);
                selectedMoveRect.Inflate(-offsetX, -offsetY);
                if (selectedMoveRect.Contains(p))
                    return DesktopRegionMouseMoveType.MoveBounds;

                var selectedResizeRect = selectedBounds;
                selectedResizeRect.Offset(thickness, thickness);
                selectedResizeRect.Inflate(grabZone, grabZone);
                if (selectedResizeRect.Contains(p))
                {
                    // A point exactly on the inner rectangle's right or bottom line is outside it,
                    // yet it can match no strict comparison here and fall through to SelectBounds.
                    if (p.X < selectedMoveRect.Left && p.Y < selectedMoveRect.Top) return DesktopRegionMouseMoveType.ResizeLeftTop;
                    if (p.X > selectedMoveRect.Right && p.Y < selectedMoveRect.Top) return DesktopRegionMouseMoveType.ResizeRightTop;
                    if (p.X > selectedMoveRect.Right && p.Y > selectedMoveRect.Bottom) return DesktopRegionMouseMoveType.ResizeRightBottom;
                    if (p.X < selectedMoveRect.Left && p.Y > selectedMoveRect.Bottom) return DesktopRegionMouseMoveType.ResizeLeftBottom;
                    if (p.X < selectedMoveRect.Left) return DesktopRegionMouseMoveType.ResizeLeft;
                    if (p.X > selectedMoveRect.Right) return DesktopRegionMouseMoveType.ResizeRight;
                    if (p.Y < selectedMoveRect.Top) return DesktopRegionMouseMoveType.ResizeTop;
                    if (p.Y > selectedMoveRect.Bottom) return DesktopRegionMouseMoveType.ResizeBottom;
                }
            }

            return DesktopRegionMouseMoveType.SelectBounds;
        }
        /// <summary>
        /// Tells a drag from a click; a release at the press point commits nothing.
        /// </summary>
        bool IsMouseMoveFromStartPoint()
        {
            if (
                _startPoint != null
                && User32.GetCursorPos(out Point p)
                && _startPoint.Value != p
                )
                return true;

            return false;
        }

        /// <summary>
        /// Commits the candidate only when it meets both minimums; otherwise any earlier selection
        /// is dropped and the canvas cleared, so a too-small new drag removes it.
        /// </summary>
        bool SelectBounds()
        {
            if (_curSelectRectangle != null
                 && _curSelectRectangle.Value.Width >= MinBoundsWidth
                 && _curSelectRectangle.Value.Height >= MinBoundsHeight)
            {
                _selectedRectangle = _curSelectRectangle;
                return true;
            }
            else
            {
                _selectedRectangle = null;
                ClearCanvas();
                return false;
            }
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _screenRegionProvider = ProviderFactory.CreateAllScreenRegionProvider();
            _screenRegion = _screenRegionProvider.GetRegion();
            _screenManager = ProviderFactory.CreateScreenManagerProvider().GetScreenManager();
            // The handle is needed for coordinate conversion, so it is created here before sizing
            // the window over the union of all screens and taking the snapshot.
            _hWnd = new WindowInteropHelper(this).EnsureHandle();
            _bounds = _screenRegion.GetBounds();
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = _bounds.Left;
            Top = _bounds.Top;
            Width = _bounds.Width;
            Height = _bounds.Height;

            CaptureDesktop();
        }

        public System.Windows.Media.Brush MaskBrush { get; set; } = new SolidColorBrush(Color.FromArgb(0xBB, 0, 0, 0));
        public System.Windows.Media.Brush Stroke1 { get; set; } = Brushes.Red;
        public System.Windows.Media.Brush Stroke2 { get; set; } = Brushes.White;
        /// <summary>
        /// Also sets the grab zone in GetMouseMoveType, which is twice this value truncated to int.
        /// </summary>
        public double SelectedBoundsThickness { get; set; } = 2;

        /// <summary>
        /// Screen-pixel rectangle of the committed selection, null until one meets the minimum
        /// size; read it after a true dialog result.
        /// </summary>
        public Rectangle? SelectedBounds => _selectedRectangle;

        /// <summary>
        /// Smallest accepted selection: resizing is raised to it, and a new drag below it is
        /// rejected.
        /// </summary>
        public double MinBoundsWidth { get; set; } = 64;
        public double MinBoundsHeight { get; set; } = 64;

        void Window_Closed(object sender, EventArgs e)
        {
            _screenRegion.TryDispose();
            _screenManager.TryDispose();
            // Drops the snapshot from both the field and the image before FreeMemory runs.
            _writeableBitmap = null;
            backImage.Source = null;
            MemoryHelper.FreeMemory();
        }

        void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // With no selection Escape closes the window; otherwise it clears the selection, and
            // the redraw, finding no press point, empties the canvas and shows maskGrid.
            if (e.Key == Key.Escape)
            {
                if (_selectedRectangle == null)
                    Close();
                else
                {
                    _startPoint = null;
                    _selectedRectangle = null;
                    OnSelectionRender();
                }
            }
        }

        void Window_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseInSelectedBounds())
            {
                // Setting DialogResult is only valid for a window shown with ShowDialog; a
                // double-click outside the selection does nothing.
                DialogResult = true;
                Close();
            }
        }
        void Window_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Activating keeps keyboard input, and so Escape, going to this window.
            if (!IsActive) Activate();
            // The cursor shape follows the current hover zone, while the drag below follows the
            // mode fixed at press time.
            switch (GetMouseMoveType())
            {
                case DesktopRegionMouseMoveType.MoveBounds:
                    Cursor = Cursors.SizeAll;
                    break;
                case DesktopRegionMouseMoveType.ResizeLeft:
                case DesktopRegionMouseMoveType.ResizeRight:
                    Cursor = Cursors.SizeWE;
                    break;
                case DesktopRegionMouseMoveType.ResizeTop:
                case DesktopRegionMouseMoveType.ResizeBottom:
                    Cursor = Cursors.SizeNS;
                    break;
                case DesktopRegionMouseMoveType.ResizeLeftTop:
                case DesktopRegionMouseMoveType.ResizeRightBottom:
                    Cursor = Cursors.SizeNWSE;
                    break;
                case DesktopRegionMouseMoveType.ResizeRightTop:
                case DesktopRegionMouseMoveType.ResizeLeftBottom:
                    Cursor = Cursors.SizeNESW;
                    break;
                default:
                    Cursor = Cursors.Arrow;
                    break;
            }


            if (e.LeftButton == MouseButtonState.Pressed)
            {
                switch (_mouseMoveType)
                {
                    case DesktopRegionMouseMoveType.MoveBounds:
                        MoveSelectedBounds();
                        // Committing on each move keeps hover hit-testing in step with the drag;
                        // the drag itself is computed from _startRectangle, so this does not
                        // affect it.
                        SelectBounds();
                        break;
                    case DesktopRegionMouseMoveType.ResizeLeft:
                    case DesktopRegionMouseMoveType.ResizeRight:
                    case DesktopRegionMouseMoveType.ResizeTop:
                    case DesktopRegionMouseMoveType.ResizeBottom:
                    case DesktopRegionMouseMoveType.ResizeLeftTop:
                    case DesktopRegionMouseMoveType.ResizeRightTop:
                    case DesktopRegionMouseMoveType.ResizeLeftBottom:
                    case DesktopRegionMouseMoveType.ResizeRightBottom:
                        ResizeSelectedBounds();
                        SelectBounds();
                        break;

                    case DesktopRegionMouseMoveType.SelectBounds:
                        // A new selection is only drawn while dragging; it is committed on
                        // release.
                        OnSelectionRender();
                        break;
                }
            }
        }
        void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                User32.GetCursorPos(out Point p);
                _startPoint = p;
                // Taken before any drag changes _selectedRectangle.
                _startRectangle = _selectedRectangle;
                _mouseMoveType = GetMouseMoveType();
            }
        }
        void Window_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Moves and resizes were already committed on each move, so only a new selection
                // needs work here.
                switch (_mouseMoveType)
                {
                    case DesktopRegionMouseMoveType.MoveBounds:
                        break;
                    case DesktopRegionMouseMoveType.SelectBounds:
                        if (IsMouseMoveFromStartPoint())
                        {
                            // Redraws at the release position so the candidate matches the final
                            // cursor before SelectBounds checks it.
                            OnSelectionRender();
                            SelectBounds();
                        }
                        break;
                }

                // Clearing the press point stops drag handling until the next left press.
                _startPoint = null;
                _mouseMoveType = DesktopRegionMouseMoveType.None;
            }
        }
    }
}
