/*
 * Settings for H.264 encoders kept in a PropertyStore. Preset and PixelFormat setters silently
 * ignore values missing from their allowed lists. Subclasses change only DefaultPreset and Presets
 * to fit their encoder.
 */
using System.Collections.Generic;
using System.Linq;

namespace ScreenRecorder.Video;

/// <summary>
/// 提供标准软件编码的 H.264 视频编码器的配置参数。
/// </summary>
/// <remarks>该类继承自 VideoCodecSettings，专用于配置基于 x264 软件编码器的 H.264 编码参数，如编码预设（Preset）和像素格式（PixelFormat）等。适用于通过 FFmpeg 调用 libx264 编码器的场景。</remarks>
public class H264Settings : VideoCodecSettings, IVideoCodecPreset
{
    public virtual string DefaultPreset => "fast";
    public virtual string Preset
    {
        // Get receives DefaultPreset as its argument, so overriding DefaultPreset in a subclass
        // changes what is passed here.
        get => Get(DefaultPreset);
        set
        {
            // Contains uses the default case-sensitive string comparison, so "Fast" is ignored
            // while "fast" is stored.
            if (Presets.Contains(value))
            {
                Set(value);
            }
        }
    }

    public virtual string PixelFormat
    {
        get => Get("yuv420p");
        set
        {
            if (PixelFormats.Contains(value))
            {
                Set(value);
            }
        }
    }
    /// <summary>
    /// Goes through the Preset setter, so DefaultPreset must appear in Presets or nothing is
    /// stored.
    /// </summary>
    public virtual void SetDefaultPreset() => Preset = DefaultPreset;
    public override IEnumerable<string> SupportedExtensions { get; } = new[] { ".mp4", ".mkv", ".avi", ".mov", ".flv", ".ts" };
    public virtual IEnumerable<string> Presets { get; } = new[] { "medium", "fast", "faster", "veryfast", "superfast", "ultrafast" };
    public virtual IEnumerable<string> PixelFormats { get; } = new[] { "yuv420p", "yuv444p" };
}
