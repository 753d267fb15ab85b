using System;
using System.Threading.Tasks;
using Process = System.Diagnostics.Process;

namespace ScreenRecorder.FFmpeg
{
    /// <summary>
    /// Runs one FFmpeg process and reports its status, log and progress.
    /// </summary>
    public interface IFFmpegTaskController
    {
        Process Process { get; }

        /// <summary>
        /// FFmpeg 任务的状态
        /// </summary>
        FFmpegTaskStatus Status { get; }

        /// <summary>
        /// FFmpeg 任务读取到的最后一行日志
        /// </summary>
        string LastLine { get; }

        /// <summary>
        /// FFmpeg 任务日志
        /// </summary>
        string Output { get; }

        /// <summary>
        /// 启用日志输出
        /// </summary>
        bool EnabledOutputLogging { get; set; }

        /// <summary>
        /// 输出行数
        /// </summary>
        int MaxOutputLines { get; set; }

        /// <summary>
        /// FFmpeg 准备中超时时长
        /// </summary>
        TimeSpan PreparingTimeout { get; set; }

        /// <summary>
        /// FFmpeg 已输出的时长
        /// </summary>
        TimeSpan Time { get; }

        /// <summary>
        /// FFmpeg 输入的输入数据的总时长
        /// </summary>
        TimeSpan Duration { get; }

        /// <summary>
        /// Raised when the task stays in Preparing longer than PreparingTimeout.
        /// </summary>
        event EventHandler PreparingTimeoutEvent;
        event EventHandler<FFmpegTaskStatus> StatusChangedEvent;

        void Write(string line);

        Task StartAsync(string arguments);

        void Stop();
    }
}
