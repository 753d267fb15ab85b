using System.Collections.Generic;

namespace ScreenRecorder.Video;

/// <summary>
/// 提供 NVIDIA NVENC 硬件加速 H.264 视频编码器的配置参数
/// </summary>
/// <remarks>该类继承自 H264Settings，专用于配置基于 NVIDIA GPU 的 H.264 硬件编码参数，如编码预设（Preset）等。适用于通过 FFmpeg 调用 h264_nvenc 编码器的场景</remarks>
public class H264NvencSettings : H264Settings, IVideoCodecPreset
{
    public override string DefaultPreset => "fast";
    /// <summary>
    /// The inherited Preset setter ignores any name not in this NVENC list; the default is "fast".
    /// </summary>
    public override IEnumerable<string> Presets { get; } = new[] { "default", "slow", "medium", "fast", "hp", "hq", "bd", "ll", "llhq", "lossless" };
}
