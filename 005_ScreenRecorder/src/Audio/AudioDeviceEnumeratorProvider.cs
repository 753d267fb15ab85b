/*
 * Returns a new NAudioDeviceEnumerator on every call; nothing is cached or shared.
 */
namespace ScreenRecorder.Audio
{
    public class AudioDeviceEnumeratorProvider : IAudioDeviceEnumeratorProvider
    {
        public IAudioDeviceEnumerator GetAudioDeviceEnumerator()
        {
            return new NAudioDeviceEnumerator();
        }
    }
}
