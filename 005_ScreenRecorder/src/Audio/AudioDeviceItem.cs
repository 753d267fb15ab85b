/*
 * Plain data for one audio device: two identifiers, two display names, its type and its state,
 * with no checks.
 */
namespace ScreenRecorder.Audio
{
    public class AudioDeviceItem
    {
        public string ID { get; set; }
        public string InstanceId { get; set; }
        public string DeviceFriendlyName { get; set; }
        public string FriendlyName { get; set; }
        public AudioDeviceType AudioDeviceType { get; set; }
        public AudioDeviceState AudioDeviceState { get; set; }
    }
}
