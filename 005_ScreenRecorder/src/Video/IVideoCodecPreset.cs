using System.Collections.Generic;

namespace ScreenRecorder.Video
{
    /// <summary>
    /// Provides methods for video codec preset.
    /// </summary>
    public interface IVideoCodecPreset
    {
        /// <summary>
        /// Gets all preset names.
        /// </summary>
        IEnumerable<string> Presets { get; }

        /// <summary>
        /// Gets or sets preset name in use.
        /// </summary>
        string Preset { get; set; }

        /// <summary>
        /// Sets default preset.
        /// </summary>
        void SetDefaultPreset();
    }
}
