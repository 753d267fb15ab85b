namespace ScreenRecorder.Video
{
    /// <summary>
    /// Provides methods for frame timer provider.
    /// </summary>
    public interface IFrameTimerProvider
    {
        /// <summary>
        /// Gets frame timer.
        /// </summary>
        /// <returns>Frame timer.</returns>
        IFrameTimer GetFrameTimer();
    }
}
