/*
 * The constructor always sets PCM encoding; block align and byte rate are computed from channels,
 * bits and sample rate.
 */
namespace ScreenRecorder.Audio
{
    /// <summary>
    /// PCM format of the audio a capture hands to the writer.
    /// </summary>
    public class WaveFormat
    {
        public WaveFormatEncoding Encoding { get; }
        public int SampleRate { get; }
        public int BitsPerSample { get; }
        public int Channels { get; }
        /// <summary>
        /// Bytes per sample frame across all channels: 16-bit stereo gives 2 * 16 / 8 = 4.
        /// </summary>
        public int BlockAlign => Channels * BitsPerSample / 8;
        /// <summary>
        /// 48000 Hz with a block align of 4 gives 192000 bytes per second.
        /// </summary>
        public int AverageBytesPerSecond => SampleRate * BlockAlign;

        public WaveFormat(int sampleRate, int bitsPerSample, int channels)
        {
            Encoding = WaveFormatEncoding.Pcm;
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            Channels = channels;
        }
    }
}
