using System;
using System.Windows;
using System.Windows.Controls;

namespace ScreenRecorder.Sys.Windows
{
    /// <summary>
    /// Raised before a selection is drawn; a handler that draws on Canvas itself sets IsHandled.
    /// </summary>
    public class SelectionRenderEventArgs : EventArgs
    {
        public Canvas Canvas { get; }
        public Rect CanvasRect { get; }
        public Rect? OldSelectedRect { get; }
        public Rect? NewSelectedRect { get; }
        public bool IsHandled { get; set; }

        public SelectionRenderEventArgs(Canvas canvas, Rect canvasRect, Rect? oldSelectedRect, Rect? newSelectedRect)
        {
            Canvas = canvas;
            CanvasRect = canvasRect;
            OldSelectedRect = oldSelectedRect;
            NewSelectedRect = newSelectedRect;
        }
    }
}
