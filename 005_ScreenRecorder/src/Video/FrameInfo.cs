using System;

namespace ScreenRecorder.Video
{
    /// <summary>
    /// Frame info.
    /// </summary>
    public struct FrameInfo
    {
        /// <summary>
        /// Frame rate.
        /// </summary>
        public int FrameRate;

        /// <summary>
        /// Frame count.
        /// </summary>
        public long FrameCount;

        /// <summary>
        /// Skipped time.
        /// </summary>
        public TimeSpan Time;
    }
}
