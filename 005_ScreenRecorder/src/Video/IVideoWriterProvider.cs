namespace ScreenRecorder.Video
{
    /// <summary>
    /// Video writer provider.
    /// </summary>
    public interface IVideoWriterProvider
    {
        /// <summary>
        /// Gets video writer.
        /// </summary>
        /// <returns>Video writer.</returns>
        IVideoWriter GetVideoWriter();
    }
}
