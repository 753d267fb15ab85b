namespace ScreenRecorder.Video;

/// <summary>
/// 表示用于 NVIDIA 硬件加速的 H.264 视频编码器的类。
/// </summary>
/// <remarks>该类实现了 IVideoCodec 接口，专用于调用 FFmpeg 的 h264_nvenc 编码器，以利用 NVIDIA GPU 硬件加速进行 H.264 视频编码。适用于需要高性能、低延迟视频编码的场景。</remarks>
public class H264NvencVideoCodec : IVideoCodec
{
    /// <summary>
    /// The FFmpeg encoder name; Settings adds NVENC presets to the shared H.264 options.
    /// </summary>
    public string Name => "h264_nvenc";
    public string FriendlyName => "H.264 (Hardware NVENC)";
    IVideoCodecSettings IVideoCodec.Settings => Settings;
    public H264NvencSettings Settings { get; } = new();
}
