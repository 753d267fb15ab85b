/*
 * Base class for codec settings kept in a PropertyStore. Quality is passed 70, and the Extension
 * getter is passed the first supported extension. Extension only accepts listed extensions.
 */
using System.Collections.Generic;
using System.Linq;
using ScreenRecorder.Common;

namespace ScreenRecorder.Video;

/// <summary>
/// 提供视频编解码器配置的基类，支持质量及封装格式等参数的设置与访问。
/// </summary>
public abstract class VideoCodecSettings : PropertyStore, IVideoCodecSettings
{
    public abstract IEnumerable<string> SupportedExtensions { get; }

    /// <summary>
    /// 获取或设置视频编码质量参数。
    /// </summary>
    public int Quality { get => Get(70); set => Set(value); }

    /// <summary>
    /// 获取或设置视频文件的扩展名（封装格式）。
    /// </summary>
    public virtual string Extension
    {
        // For H264Settings the first listed extension is ".mp4".
        get => Get(SupportedExtensions.FirstOrDefault());
        set
        {
            // Unlike the H.264 preset checks, this match ignores case, e.g. ".MP4" is accepted and
            // stored as given.
            if (SupportedExtensions.Contains(value, System.StringComparer.OrdinalIgnoreCase))
            {
                Set(value);
            }
        }
    }
}
