/*
 * Describes the AAC audio codec and keeps its settings: a quality that reads 70 until set, and a
 * file extension chosen from three supported ones, reading ".aac" until set.
 */
using System.Collections.Generic;
using System.Linq;
using ScreenRecorder.Common;

namespace ScreenRecorder.Audio
{
    public class AacAudioCodec : IAudioCodec
    {
        public string Name => "aac";
        public string FriendlyName => "AAC";
        IAudioCodecSettings IAudioCodec.Settings => Settings;
        public AacSettings Settings { get; } = new AacSettings();
    }

    public class AacSettings : PropertyStore, IAudioCodecSettings
    {
        public int Quality { get => Get(70); set => Set(value); }

        public IEnumerable<string> SupportedExtensions { get; } = new[] { ".aac", ".m4a", ".mp4" };

        public string Extension
        {
            get => Get(SupportedExtensions.FirstOrDefault());
            set
            {
                // An unsupported extension is ignored rather than stored, so Extension keeps its
                // old value; the match ignores case, and the caller's casing is what gets stored.
                if (SupportedExtensions.Contains(value, System.StringComparer.OrdinalIgnoreCase))
                {
                    Set(value);
                }
            }
        }
    }
}
