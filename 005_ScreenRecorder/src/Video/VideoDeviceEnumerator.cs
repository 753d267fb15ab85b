/*
 * Lists cameras by querying WMI for Plug and Play entities whose PNPClass is Camera. It yields
 * each one lazily as a VideoDeviceItem, and the searcher is disposed when enumeration ends.
 */
using System.Collections.Generic;
using System.Management;

namespace ScreenRecorder.Video;

/// <summary>
/// 提供系统视频设备（如摄像头）枚举功能的实现类。
/// </summary>
public class VideoDeviceEnumerator : IVideoDeviceEnumerator
{
    /// <summary>
    /// 获取系统中所有可用的视频设备列表。
    /// </summary>
    /// <returns>返回系统中所有可用的视频设备</returns>
    public IEnumerable<VideoDeviceItem> GetAllDevices()
    {
        // 指向摄像头类（PNPClass='Camera'）
        using ManagementObjectSearcher searcher = new("SELECT * FROM Win32_PnPEntity WHERE PNPClass = 'Camera'");

        // The query runs only when the caller starts enumerating, not when GetAllDevices is
        // called.
        foreach (ManagementBaseObject device in searcher.Get())
        {
            // A missing Caption or DeviceID gives a null FriendlyName or ID rather than an
            // exception.
            yield return new VideoDeviceItem()
            {
                FriendlyName = device["Caption"]?.ToString(), ID = device["DeviceID"]?.ToString(),
            };
        }
    }
}
