/*
 * A subset of WAVE format tags, typed as ushort like the header field: PCM 1, IEEE float 3, MP3
 * 85, extensible 0xFFFE.
 */
namespace ScreenRecorder.Audio
{
    public enum WaveFormatEncoding : ushort
    {
        Unknown = 0,
        Pcm = 1,
        Float = 3,
        Mp3 = 85,
        Extensible = 65534
    }
}
