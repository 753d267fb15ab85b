namespace ScreenRecorder.Sys
{
    /// <summary>
    /// Provides methods for screen manager provider.
    /// </summary>
    public interface IScreenManagerProvider
    {
        /// <summary>
        /// Gets screen manager.
        /// </summary>
        /// <returns>Screen manager.</returns>
        IScreenManager GetScreenManager();
    }
}
