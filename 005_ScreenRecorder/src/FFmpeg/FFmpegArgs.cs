/*
 * Base for FFmpeg argument builders. Subclasses append tokens to Args, and GetArgs joins them with
 * single spaces.
 */
using System.Collections.Generic;

namespace ScreenRecorder.FFmpeg
{
    public abstract class FFmpegArgs
    {
        protected readonly List<string> Args = new List<string>();

        /// <summary>
        /// 获取已写入的参数值。
        /// </summary>
        public virtual string GetArgs()
        {
            return string.Join(" ", Args);
        }
    }
}
