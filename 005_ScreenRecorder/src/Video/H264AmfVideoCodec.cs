namespace ScreenRecorder.Video;

/// <summary>
/// 表示用于 AMF 硬件加速的 H.264 视频编码器。
/// </summary>
public class H264AmfVideoCodec : IVideoCodec
{
    /// <summary>
    /// The encoder name passed to the FFmpeg support query.
    /// </summary>
    public string Name => "h264_amf";
    public string FriendlyName => "H.264 (Hardware AMF)";
    IVideoCodecSettings IVideoCodec.Settings => Settings;
    public H264AmfSettings Settings { get; } = new();
}
