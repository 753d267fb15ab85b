using System.Drawing;

namespace ScreenRecorder.Sys
{
    /// <summary>
    /// Provides methods for region.
    /// </summary>
    public interface IRegion
    {
        /// <summary>
        /// Gets all screens in the region.
        /// </summary>
        /// <returns>All screens.</returns>
        ScreenInfo[] GetScreens();

        /// <summary>
        /// Gets bounds.
        /// </summary>
        /// <returns>Bounds.</returns>
        Rectangle GetBounds();
    }
}
