namespace ScreenRecorder.Video
{
    /// <summary>
    /// Provides methods for video frame capture provider.
    /// </summary>
    public interface IVideoFrameCaptureProvider
    {
        /// <summary>
        /// Gets video frame capture.
        /// </summary>
        /// <returns>Video frame capture.</returns>
        IVideoFrameCapture GetVideoFrameCapture();
    }
}
