/*
 * Factory that supplies an IAudioDeviceEnumerator instance.
 */
namespace ScreenRecorder.Audio
{
    public interface IAudioDeviceEnumeratorProvider
    {
        IAudioDeviceEnumerator GetAudioDeviceEnumerator();
    }
}
