/*
 * Turns an AAC codec's quality setting into FFmpeg audio arguments. Quality selects a bitrate from
 * a fixed table, and the typed Apply writes the codec name, a strictness flag and that bitrate
 * into the output.
 */
using System;
using ScreenRecorder.Audio;

namespace ScreenRecorder.FFmpeg
{
    public class AacAudioCodecEx : IAudioCodecEx
    {
        public Type AudioCodecType => typeof(AacAudioCodec);

        public void Apply(AacAudioCodec codec, FFmpegOutputArgs output)
        {
            // Quality is scaled onto the table length. For example, quality 50 gives round(12 ×
            // 0.5) = 6, which is 192k. Quality 0 gives index 0, which is 32k. Quality 100 gives
            // 12, which the next check clamps to 11, which is 512k.
            var index = (int)Math.Round(s_r_aacBitrates.Length * codec.Settings.Quality / 100d);
            if (index >= s_r_aacBitrates.Length)
            {
                index = s_r_aacBitrates.Length - 1;
            }
            int bitrate = s_r_aacBitrates[index];

            output
                .SetAudioCodec(codec.Name)
                .AddArg("-strict -2")
                .AddArg("b:a", $"{bitrate}k");
        }

        void IAudioCodecEx.Apply(IAudioCodec codec, FFmpegOutputArgs output)
        {
            Apply(codec as AacAudioCodec, output);
        }

        private static readonly int[] s_r_aacBitrates = new int[] { 32, 48, 64, 96, 128, 160, 192, 256, 320, 384, 448, 512 };
    }
}
