/*
 * Factory that supplies an IAudioCapture instance to the recorder.
 */
namespace ScreenRecorder.Audio
{
    public interface IAudioCaptureProvider
    {
        IAudioCapture GetAudioCapture();
    }
}
