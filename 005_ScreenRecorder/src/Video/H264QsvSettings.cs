using System.Collections.Generic;

namespace ScreenRecorder.Video;

/// <summary>
/// 提供 QSV（Quick Sync Video）硬件加速 H.264 视频编码器的配置参数
/// </summary>
/// <remarks>该类继承自 H264Settings，专用于配置基于 Intel QSV 的 H.264 硬件编码参数，如编码预设（Preset）等。适用于通过 FFmpeg 调用 h264_qsv 编码器的场景</remarks>
public class H264QsvSettings : H264Settings, IVideoCodecPreset
{
    public override string DefaultPreset => "fast";
    /// <summary>
    /// A narrower list than libx264, so values such as "ultrafast" are ignored by the Preset
    /// setter.
    /// </summary>
    public override IEnumerable<string> Presets { get; } = new[] { "medium", "fast", "faster", "veryfast" };
}
