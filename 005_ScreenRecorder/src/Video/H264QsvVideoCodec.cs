namespace ScreenRecorder.Video;

/// <summary>
/// 表示用于 QSV 硬件加速的 H.264 视频编码器的类。
/// </summary>
/// <remarks>该类实现了 IVideoCodec 接口，通过调用 FFmpeg 的 h264_qsv 编码器，利用 Intel QSV 硬件加速进行 H.264 视频编码。适用于需要高性能、低延迟视频编码的场景。</remarks>
public class H264QsvVideoCodec : IVideoCodec
{
    /// <summary>
    /// The FFmpeg encoder name; Settings limits presets to the QSV list.
    /// </summary>
    public string Name => "h264_qsv";
    public string FriendlyName => "H.264 (Hardware QSV)";
    IVideoCodecSettings IVideoCodec.Settings => Settings;
    public H264QsvSettings Settings { get; } = new();
}
