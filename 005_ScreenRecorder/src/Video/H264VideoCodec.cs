namespace ScreenRecorder.Video;

/// <summary>
/// 表示用于视频编码的 H.264 编码器的实现类。
/// </summary>
/// <remarks>该类实现了 IVideoCodec 接口，提供对 H.264 视频编码的基本支持，适用于需要将视频帧编码为 H.264 格式的场景。类中包含了编码器的名称、友好名称以及相关设置的属性。</remarks>
public class H264VideoCodec : IVideoCodec
{
    /// <summary>
    /// The software encoder, using the full libx264 preset list with "fast" as default.
    /// </summary>
    public string Name => "libx264";
    public string FriendlyName => "H.264 (Software)";
    IVideoCodecSettings IVideoCodec.Settings => Settings;
    public H264Settings Settings { get; } = new();
}
