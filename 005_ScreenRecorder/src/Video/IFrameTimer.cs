namespace ScreenRecorder.Video
{
    /// <summary>
    /// Frame timer.
    /// </summary>
    public interface IFrameTimer
    {
        /// <summary>
        /// Raised when new frame is ready.
        /// </summary>
        event FrameHandler FrameHandler;

        /// <summary>
        /// Gets a value indicating whether timer is running or not.
        /// </summary>
        bool IsRuning { get; }

        /// <summary>
        /// Gets or sets a value of frame rate. Default value is 60.
        /// </summary>
        int FrameRate { get; set; }

        /// <summary>
        /// Gets count of frame per second.
        /// </summary>
        int FrameCountPerSeconds { get; }

        /// <summary>
        /// Start timer.
        /// </summary>
        void Start();

        /// <summary>
        /// Stop timer.
        /// </summary>
        void Stop();
    }
}
