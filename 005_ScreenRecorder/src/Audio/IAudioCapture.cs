/*
 * Contract for an audio source: Start it, pull PCM bytes in WaveFormat through Read, Stop it, and
 * query peak levels per device type.
 */
namespace ScreenRecorder.Audio
{
    public interface IAudioCapture
    {
        WaveFormat WaveFormat { get; }

        int Read(byte[] buffer, int offset, int count);

        void Start();

        void Stop();

        float GetPeakVolume(AudioDeviceType deviceType);
    }
}
