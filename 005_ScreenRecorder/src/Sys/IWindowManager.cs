using System.Collections.Generic;

namespace ScreenRecorder.Sys
{
    /// <summary>
    /// Manage windows in the system.
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// Enumerates all top window.
        /// </summary>
        /// <returns>All window info.</returns>
        IEnumerable<WindowInfo> EnumWindows();

        /// <summary>
        /// Updates window info.
        /// </summary>
        /// <param name="windowInfo">Window info.</param>
        /// <returns>True for success and false for failed.</returns>
        bool UpdateWindowInfo(ref WindowInfo windowInfo);
    }
}
