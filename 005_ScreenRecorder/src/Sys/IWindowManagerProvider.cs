namespace ScreenRecorder.Sys
{
    /// <summary>
    /// Provides methods for window manager provider.
    /// </summary>
    public interface IWindowManagerProvider
    {
        /// <summary>
        /// Gets window manager.
        /// </summary>
        /// <returns>Window manager.</returns>
        IWindowManager GetWindowManager();
    }
}
