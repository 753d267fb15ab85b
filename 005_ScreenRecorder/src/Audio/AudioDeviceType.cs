/*
 * Direction of an audio endpoint. NAudio's DataFlow is cast straight into it, so Render must stay
 * 0 and Capture 1.
 */
namespace ScreenRecorder.Audio
{
    public enum AudioDeviceType
    {
        Render = 0,
        Capture,
    }
}
