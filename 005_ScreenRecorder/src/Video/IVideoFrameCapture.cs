using System.Drawing;
using ScreenRecorder.Imaging;

namespace ScreenRecorder.Video
{
    /// <summary>
    /// Captures video frames.
    /// </summary>
    public interface IVideoFrameCapture
    {
        /// <summary>
        /// Gets current frame.
        /// </summary>
        IImage CurrentFrame { get; }

        /// <summary>
        /// Gets image format of current frame.
        /// </summary>
        IImageFormat Format { get; }

        /// <summary>
        /// Gets captured bounds.
        /// </summary>
        Rectangle Bounds { get; }

        /// <summary>
        /// Copies current frame to a buffer.
        /// </summary>
        /// <param name="buffer">Destination buffer to copy.</param>
        void CopyCurrentFrameTo(byte[] buffer);

        /// <summary>
        /// Start capturing.
        /// </summary>
        void Start();

        /// <summary>
        /// Stop capturing.
        /// </summary>
        void Stop();
    }
}
