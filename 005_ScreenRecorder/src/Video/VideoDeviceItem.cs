/*
 * Holds a video device's ID and its display name.
 */
namespace ScreenRecorder.Video
{
    public class VideoDeviceItem
    {
        public string ID { get; set; }
        public string FriendlyName { get; set; }
    }
}
