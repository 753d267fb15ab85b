using ScreenRecorder.Audio;
using ScreenRecorder.Imaging;
using System;
using System.Threading.Tasks;

namespace ScreenRecorder.Video
{
    /// <summary>
    /// Video writer.
    /// </summary>
    public interface IVideoWriter
    {
        /// <summary>
        /// Gets or sets the path of output file.
        /// </summary>
        String OutputFilePath { get; set; }

        /// <summary>
        /// Gets or sets input width.
        /// </summary>
        int Width { get; set; }

        /// <summary>
        /// Gets or sets input height.
        /// </summary>
        int Height { get; set; }

        /// <summary>
        /// Gets or sets output width, null means use input width.
        /// </summary>
        int? OutputWidth { get; set; }

        /// <summary>
        /// Gets or sets output height, null means use input height.
        /// </summary>
        int? OutputHeight { get; set; }

        /// <summary>
        /// Gets or sets input frame rate.
        /// </summary>
        int FrameRate { get; set; }

        /// <summary>
        /// Gets or sets output frame rate.
        /// </summary>
        int OutputFrameRate { get; set; }

        /// <summary>
        /// Gets or sets image format.
        /// </summary>
        IImageFormat ImageFormat { get; set; }

        /// <summary>
        /// Gets or sets video codec.
        /// </summary>
        IVideoCodec VideoCodec { get; set; }

        /// <summary>
        /// Gets or sets audio codec.
        /// </summary>
        IAudioCodec AudioCodec { get; set; }

        /// <summary>
        /// Gets or sets wave format.
        /// </summary>
        WaveFormat WaveFormat { get; set; }

        /// <summary>
        /// Gets bytes per video frame.
        /// </summary>
        int VideoFrameBytes { get; }

        /// <summary>
        /// Gets bytes per audio frame.
        /// </summary>
        int AudioBytesPerFrame { get; }

        /// <summary>
        /// Gets a value indicating whether the output file has been opened.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the exception that occured while the output file is opened.
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Writes video to output file asynchronously.
        /// </summary>
        /// <param name="buffer">Buffer of frame.</param>
        /// <param name="offset">Buffer offset.</param>
        /// <param name="length">Buffer length.</param>
        /// <returns>Task.</returns>
        Task WriteVideoAsync(byte[] buffer, int offset, int length);

        /// <summary>
        /// Writes audio to output file asynchronously.
        /// </summary>
        /// <param name="buffer">Buffer of frame.</param>
        /// <param name="offset">Buffer offset.</param>
        /// <param name="length">Buffer length.</param>
        /// <returns>Task.</returns>
        Task WriteAudioAsync(byte[] buffer, int offset, int length);

        /// <summary>
        /// Opens output file to write asynchronously.
        /// </summary>
        /// <returns>Task.</returns>
        Task OpenAsync();

        /// <summary>
        /// Closes output file asynchronously.
        /// </summary>
        /// <returns>Task.</returns>
        Task CloseAsync();
    }
}
