namespace ScreenRecorder.Video
{
    /// <summary>
    /// Provides methods for video device enumerator provider.
    /// </summary>
    public interface IVideoDeviceEnumeratorProvider
    {
        /// <summary>
        /// Gets video device enumerator.
        /// </summary>
        /// <returns>Video device enumerator.</returns>
        IVideoDeviceEnumerator GetVideoDeviceEnumerator();
    }
}
