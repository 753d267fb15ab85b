using System.Collections.Generic;

namespace ScreenRecorder.Video
{
    /// <summary>
    /// Provides methods to set video codec settings.
    /// </summary>
    public interface IVideoCodecSettings
    {
        /// <summary>
        /// Gets or sets codec quality, it means smaller file with less clearer video
        /// if value is between 1 and 51, it means better video and large file if vlaue is less than 1.
        /// </summary>
        int Quality { get; set; }

        /// <summary>
        /// Gets all supported extensions.
        /// </summary>
        IEnumerable<string> SupportedExtensions { get; }

        /// <summary>
        /// Gets or sets current extension.
        /// </summary>
        string Extension { get; set; }
    }
}
