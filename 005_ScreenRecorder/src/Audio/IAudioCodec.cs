using System.Collections.Generic;

namespace ScreenRecorder.Audio
{
    /// <summary>
    /// Describes an audio codec by name along with its settings.
    /// </summary>
    public interface IAudioCodec
    {
        /// <summary>
        /// 名称
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 友好名称
        /// </summary>
        string FriendlyName { get; }
        /// <summary>
        /// 设置项
        /// </summary>
        IAudioCodecSettings Settings { get; }
    }

    public interface IAudioCodecSettings
    {
        /// <summary>
        /// 质量
        /// </summary>
        int Quality { get; set; }
        /// <summary>
        /// 支持的封装格式的扩展名列表
        /// </summary>
        IEnumerable<string> SupportedExtensions { get; }
        /// <summary>
        /// 封装格式的扩展名，空字符串则表示自动选择
        /// </summary>
        string Extension { get; set; }
    }
}
