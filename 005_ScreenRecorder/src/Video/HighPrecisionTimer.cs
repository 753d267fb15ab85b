using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ScreenRecorder.Video;

/// <summary>
/// 表示一个高精度计时器，用于实现线程安全的延迟等待操作。
/// </summary>
public class HighPrecisionTimer : IDisposable
{
    /// <summary>
    /// Matches the parameter layout of the winmm timer callback.
    /// </summary>
    public delegate void TimerEventHandler(int id, int msg, nint user, nint dw1, nint dw2);

    /// <summary>
    /// One-shot mode fires the callback once per scheduled event.
    /// </summary>
    private const int TIME_ONESHOT = 0;

    /// <summary>
    /// The delegate is held in a field so the instance passed to native code stays reachable while
    /// the timer exists.
    /// </summary>
    private readonly TimerEventHandler r_handler;
    private int _timerId;

    [DllImport("winmm.dll", SetLastError = true)]
    public static extern int timeSetEvent(int msDelay, int msResolution, TimerEventHandler handler, nint user, int eventType);

    private AutoResetEvent _timerEvent = new(false);

    /// <summary>
    /// 初始化 HighPrecisionTimer 类的新实例，并设置滴答事件处理程序。
    /// </summary>
    /// <remarks>该构造函数会绑定计时器的滴答事件处理方法，确保计时器在触发时能够正确执行相关逻辑。</remarks>
    public HighPrecisionTimer()
    {
        r_handler = Tick;
    }

    /// <summary>
    /// 使当前线程等待指定的毫秒数
    /// </summary>
    /// <param name="millisecondsTimeout">要等待的毫秒数。</param>
    /// <exception cref="ObjectDisposedException">当计时器已被释放时抛出。</exception>
    public void Wait(int millisecondsTimeout)
    {
        // Each call schedules a new one-shot event at 1 ms resolution and blocks until its
        // callback fires.
        if (_timerEvent == null) throw new ObjectDisposedException(nameof(HighPrecisionTimer));

        // 定时器分辨率设为 1 毫秒
        _timerId = timeSetEvent(millisecondsTimeout, 1, r_handler, IntPtr.Zero, TIME_ONESHOT);

        // 阻塞当前线程，直到定时器触发
        // A delay the timer refuses gives id 0 and no callback, so there is nothing to wait for.
        if (_timerId != 0) _timerEvent.WaitOne();
    }

    /// <summary>
    /// 当定时器触发时执行的操作。
    /// </summary>
    /// <remarks>该方法会在定时器触发时设置内部事件，从而通知其他线程定时器的触发。</remarks>
    private void Tick(int id, int msg, nint user, nint dw1, nint dw2) => _timerEvent.Set();

    /// <summary>
    /// 释放由高分辨率计时器使用的所有资源。
    /// </summary>
    /// <remarks>释放托管资源时会释放并置空内部的等待事件对象。此方法通常在对象销毁前调用，以确保资源被正确释放。</remarks>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // Nulling the event makes a later Wait throw ObjectDisposedException.
                _timerEvent.Dispose();
                _timerEvent = null;
            }

            disposedValue = true;
        }
    }
    private bool disposedValue;
    /// <summary>
    /// 释放高分辨率计时器资源。
    /// </summary>
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
