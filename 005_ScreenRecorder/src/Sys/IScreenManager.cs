using System;
using System.Collections.Generic;
using System.Drawing;

namespace ScreenRecorder.Sys
{
    /// <summary>
    /// Manages screens/monitors in the system.
    /// </summary>
    public interface IScreenManager
    {
        /// <summary>
        /// Occurs when screen info has been changed.
        /// </summary>
        event EventHandler<ScreenInfoChangedEventArgs> ScreenInfoChanged;

        /// <summary>
        /// Gets all screens.
        /// </summary>
        /// <returns>All screens.</returns>
        IEnumerable<ScreenInfo> GetAllScreens();

        /// <summary>
        /// Gets screen by index.
        /// </summary>
        /// <param name="index">Index of screen to get.</param>
        /// <returns>Screen.</returns>
        ScreenInfo GetScreen(int index);

        /// <summary>
        /// Gets screen by mouse point.
        /// </summary>
        /// <param name="point">Mouse point.</param>
        /// <returns>Screen.</returns>
        ScreenInfo GetScreenByMousePoint(Point point);

        /// <summary>
        /// Gets screen by mouse point.
        /// </summary>
        /// <returns>Screen.</returns>
        ScreenInfo GetScreenByMousePoint();

        /// <summary>
        /// Gets primary screen.
        /// </summary>
        /// <returns>Primary screen.</returns>
        ScreenInfo GetPrimaryScreen();

        /// <summary>
        /// Converts the screen coordinates of a specified point on the screen to client-area coordinates.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <param name="point">Screen point to convert.</param>
        /// <returns>Client point.</returns>
        Point ScreenToClientPoint(IntPtr hWnd, Point point);

        /// <summary>
        /// Converts the client-area coordinates of a specified point to screen coordinates.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <param name="point">Client point to convert.</param>
        /// <returns>Screen point.</returns>
        Point ClientToScreenPoint(IntPtr hWnd, Point point);

        /// <summary>
        /// Converts the screen coordinates of a rectangle to client-area coordinates.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <param name="rect">Screen rectangle to convert.</param>
        /// <returns>Client rectangle.</returns>
        Rectangle ScreenToClientRectangle(IntPtr hWnd, Rectangle rect);

        /// <summary>
        /// Converts the client-area coordinates of a rectangle to screen coordinates.
        /// </summary>
        /// <param name="hWnd">Ptr to window.</param>
        /// <param name="rect">Client rectangle to convert.</param>
        /// <returns>Screen rectangle.</returns>
        Rectangle ClientToScreenRectangle(IntPtr hWnd, Rectangle rect);
    }
}
