namespace ScreenRecorder.Video
{
    /// <summary>
    /// Record status.
    /// </summary>
    public enum RecordStatus
    {
        /// <summary>
        /// Stopped.
        /// </summary>
        Stopped,

        /// <summary>
        /// Recording.
        /// </summary>
        Recording,

        /// <summary>
        /// Paused.
        /// </summary>
        Paused,

        /// <summary>
        /// Error occurs.
        /// </summary>
        Error,

        /// <summary>
        /// Done recording.
        /// </summary>
        Ended
    }
}
