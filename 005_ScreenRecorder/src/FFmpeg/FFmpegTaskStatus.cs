namespace ScreenRecorder.FFmpeg
{
    /// <summary>
    /// Status of an FFmpeg task, from Unstarted to Complated or Failed.
    /// </summary>
    public enum FFmpegTaskStatus
    {
        /// <summary>
        /// 未开始
        /// </summary>
        Unstarted,
        /// <summary>
        /// FFmpeg准备中
        /// </summary>
        Preparing,
        /// <summary>
        /// FFmpeg运行中
        /// </summary>
        Running,
        /// <summary>
        /// FFmpeg任务完成
        /// </summary>
        Complated,
        /// <summary>
        /// FFmpeg任务失败
        /// </summary>
        Failed
    }
}
