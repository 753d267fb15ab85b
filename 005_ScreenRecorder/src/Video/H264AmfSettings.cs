using System.Collections.Generic;

namespace ScreenRecorder.Video;

/// <summary>
/// 提供 AMF 硬件加速 H.264 视频编码器的配置参数。
/// </summary>
public class H264AmfSettings : H264Settings, IVideoCodecPreset
{
    /// <summary>
    /// The Preset setter accepts only these three AMF names.
    /// </summary>
    public override string DefaultPreset => "speed";
    public override IEnumerable<string> Presets { get; } = new[] { "balanced", "speed", "quality" };
}
