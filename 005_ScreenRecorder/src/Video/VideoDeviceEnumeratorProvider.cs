namespace ScreenRecorder.Video;

/// <summary>
/// 提供 IVideoDeviceEnumerator 的实例，用于枚举系统中的视频设备。
/// </summary>
public class VideoDeviceEnumeratorProvider : IVideoDeviceEnumeratorProvider
{
    /// <summary>
    /// 获取视频设备枚举器的实例。
    /// </summary>
    /// <returns>返回一个 VideoDeviceEnumerator 实例</returns>
    public IVideoDeviceEnumerator GetVideoDeviceEnumerator()
    {
        // Returns a new enumerator per call, with no state shared between queries.
        return new VideoDeviceEnumerator();
    }
}
