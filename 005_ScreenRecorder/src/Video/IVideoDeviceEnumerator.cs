using System.Collections.Generic;

namespace ScreenRecorder.Video
{
    /// <summary>
    /// Enumerate video device.
    /// </summary>
    public interface IVideoDeviceEnumerator
    {
        /// <summary>
        /// Gets all video device.
        /// </summary>
        /// <returns>All video device.</returns>
        IEnumerable<VideoDeviceItem> GetAllDevices();
    }
}
