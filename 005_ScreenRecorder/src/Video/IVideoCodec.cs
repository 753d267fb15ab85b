namespace ScreenRecorder.Video
{
    /// <summary>
    /// Provides methods for video codec.
    /// </summary>
    public interface IVideoCodec
    {
        /// <summary>
        /// Gets name of the codec.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets friendly name of the codec.
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        /// Gets settings.
        /// </summary>
        IVideoCodecSettings Settings { get; }
    }
}
