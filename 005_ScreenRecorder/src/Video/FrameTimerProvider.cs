using System;

namespace ScreenRecorder.Video;

/// <summary>
/// 提供基于指定帧率的定时器提供者实例。
/// </summary>
public class FrameTimerProvider : IFrameTimerProvider
{
    private readonly int _frameRate;

    /// <summary>
    /// 初始化 FrameTimerProvider 类的新实例。
    /// </summary>
    /// <remarks>通过指定有效的帧率来配置定时器提供者，以控制视频帧的更新频率。帧率必须为正整数，以确保定时器正常工作。</remarks>
    /// <param name="frameRate">用于控制视频帧更新速率的帧率值。必须为正整数，以确保定时器正常工作。</param>
    /// <exception cref="ArgumentOutOfRangeException">当 <paramref name="frameRate"/> 参数小于 1 时，抛出该异常。</exception>
    public FrameTimerProvider(int frameRate)
    {
        // An invalid rate fails when the provider is built, not later when a timer is requested.
        if (frameRate < 1)
        {
            throw new ArgumentOutOfRangeException("The FrameRate must be greater than 1.");
        }
        _frameRate = frameRate;
    }

    /// <summary>
    /// 获取一个定时器实例，该实例用于控制帧率的定时器。
    /// </summary>
    /// <remarks>返回的定时器对象可用于触发周期性的帧更新操作。</remarks>
    /// <returns>一个表示帧定时器的定时器对象。</returns>
    public IFrameTimer GetFrameTimer()
    {
        // Each call returns a new, stopped timer that the caller owns.
        return new FrameTimer(_frameRate);
    }
}
