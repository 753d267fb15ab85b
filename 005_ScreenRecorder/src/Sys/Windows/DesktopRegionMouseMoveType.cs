/*
 * Names the mouse drag modes for a desktop region: none, selecting, moving, or resizing by one
 * edge or corner.
 */
namespace ScreenRecorder.Sys.Windows
{
    internal enum DesktopRegionMouseMoveType
    {
        /// <summary>
        /// As the first member, None is the default value of the enum.
        /// </summary>
        None,
        SelectBounds,
        MoveBounds,
        ResizeLeft,
        ResizeRight,
        ResizeTop,
        ResizeBottom,
        ResizeLeftTop,
        ResizeRightTop,
        ResizeLeftBottom,
        ResizeRightBottom
    }
}
