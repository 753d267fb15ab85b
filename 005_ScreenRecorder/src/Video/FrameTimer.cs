using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ScreenRecorder.Video;

/// <summary>
/// 提供固定帧率的定时器功能，支持高精度帧间隔同步。
/// </summary>
/// <remarks>该类通过独立线程驱动帧回调，利用 Stopwatch 实现高精度时间控制，并结合 HighPrecisionTimer 与 SpinWait 混合策略优化帧间隔等待，以减少 CPU 占用并提升定时精度。适用于视频录制、游戏循环等对帧率稳定性要求较高的场景。</remarks>
public class FrameTimer : IFrameTimer
{
    /// <summary>
    /// 每帧触发的事件，处理程序返回 false 时停止帧循环。
    /// </summary>
    public event FrameHandler FrameHandler;

    /// <summary>
    /// 获取一个值，指示定时器是否正在运行。
    /// </summary>
    public bool IsRuning => _isRuning;

    private int _frameRate;
    /// <summary>
    /// 获取或设置帧率（每秒帧数）
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">当设置的帧率小于 1 时抛出。</exception>
    /// <exception cref="InvalidOperationException">当定时器正在运行时尝试修改帧率会抛出此异常。</exception>
    /// <remarks>调用此属性的 Set 访问器时，必须确保定时器未在运行，否则会引发异常。该属性用于控制定时器的帧间隔时间，从而影响帧回调的频率。</remarks>
    public int FrameRate
    {
        get
        {
            lock (r_lock)
            {
                return _frameRate;
            }
        }
        set
        {
            if (value < 1)
            {
                // Rates below 1 are rejected because the interval is 1000 / rate milliseconds.
                throw new ArgumentOutOfRangeException("The FrameRate must be greater than 1.");
            }

            if (_isRuning)
            {
                throw new InvalidOperationException("The current timer is running.");
            }

            lock (r_lock)
            {
                // Checked again under the lock because Start sets the flag under the same lock.
                if (_isRuning)
                {
                    throw new InvalidOperationException("The current timer is running.");
                }
                _frameRate = value;

                // For example, 30 fps gives an interval of about 33.33 ms, and 24 fps gives about
                // 41.67 ms.
                _frameInterval = TimeSpan.FromMilliseconds(1000.0 / _frameRate);
            }
        }
    }

    /// <summary>
    /// The number of frames handled in the last second, taken from the list FrameLoop maintains.
    /// </summary>
    public int FrameCountPerSeconds => r_frameCounter.Count;

    private TimeSpan _frameInterval;

    private readonly object r_lock = new();
    private readonly Stopwatch r_sw;
    private long _frameCount;
    private readonly List<double> r_frameCounter = new List<double>();

    private CancellationTokenSource _cts;
    private bool _isRuning;
    private Thread _thread;

    /// <summary>
    /// 初始化 FrameTimer 类的新实例，指定固定帧率。
    /// </summary>
    /// <param name="frameRate">要设置的帧率（FPS）。该参数决定定时器如何调度帧事件。</param>
    /// <remarks>该构造函数会初始化内部计时器（Stopwatch）并设置帧率，确保定时器已准备好运行。</remarks>
    public FrameTimer(int frameRate)
    {
        FrameRate = frameRate;
        r_sw = new Stopwatch();
    }

    /// <summary>
    /// 调用帧事件处理程序。
    /// </summary>
    /// <param name="frameInfo">当前帧的信息。</param>
    /// <returns>未注册处理程序时返回 true；处理程序抛出异常时返回 false；否则返回处理程序的结果。</returns>
    private bool DoFrameHandler(FrameInfo frameInfo)
    {
        if (FrameHandler == null)
        {
            return true;
        }
        try
        {
            // A handler exception ends the loop, the same as returning false. With several
            // handlers attached, only the last one's result counts.
            return FrameHandler?.Invoke(frameInfo) ?? false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 处理帧事件的核心逻辑，使用高精度计时和混合等待策略，以实现稳定的帧率控制。
    /// </summary>
    /// <remarks>该方法通过以下优化实现精确的帧率同步：落后时不等待而直接进入下一次采集、基于时间差的混合等待策略（结合 HighPrecisionTimer 和 SpinWait）、启用系统高精度计时以提高时间控制精度。避免了使用 Sleep 等低精度等待方法，从而减少 CPU 占用并提升定时精度。</remarks>
    /// <param name="cts">用于取消帧循环的取消令牌源。</param>
    private void FrameLoop(CancellationTokenSource cts)
    {
        // The stopwatch starts without a reset, so elapsed time and _frameCount carry over from an
        // earlier run of this timer.
        r_sw.Start();
        r_frameCounter.Clear();
        try
        {
            using var waitTimer = new HighPrecisionTimer();
            var tick0 = r_sw.Elapsed;
            while (!cts.IsCancellationRequested)
            {
                // 1. 根据已流逝的时间计算应到达的帧序号
                var frame = (int)(_frameRate * tick0.TotalSeconds);
                // The expected frame index is rate × elapsed seconds, so 30 fps at 2.5 s gives 75.
                // A frame is handled only while the count has not passed that index, so a loop
                // running ahead of schedule skips handling.
                if (_frameCount <= frame)
                {
                    var info = new FrameInfo()
                    {
                        FrameRate = _frameRate,
                        FrameCount = ++_frameCount,
                        Time = tick0
                    };
                    if (!DoFrameHandler(info))
                    {
                        break;
                    }
                    // Only timestamps from the last 1000 ms are kept, so the count is the number
                    // of frames handled in the past second.
                    r_frameCounter.Add(tick0.TotalMilliseconds);
                    r_frameCounter.RemoveAll((p) => tick0.TotalMilliseconds - p > 1000);
                }
                // 2. 精准等待：下一帧时间点 = 当前帧开始时间点 + 间隔时间
                var currentTime = r_sw.Elapsed;
                // The next frame is due one interval after this iteration began, not after the
                // handler finished.
                var nextFrameTime = tick0 + _frameInterval;
                var sleepTime = (nextFrameTime - currentTime);

                // 自动平衡策略 阈值 2ms
                var sleepMilliseconds = (int)sleepTime.TotalMilliseconds;
                // 3. 计算剩余等待时间
                if (sleepMilliseconds > 2)
                {
                    // Waits of 2 ms or less go to no timer at all. A negative value means the loop
                    // is behind, and it moves on at once.
                    waitTimer.Wait(sleepMilliseconds);
                }
                // 过载时不再等待，直接进入下一次采集，直到帧率达到所设定的帧率
                // 仅当最近一秒内的帧数超过设定帧率（阈值 1 帧）时，才自旋等待
                if (r_frameCounter.Count > _frameRate + 1)
                {
                    // 自旋等待直到满一个帧间隔
                    while ((r_sw.Elapsed - tick0) < _frameInterval)
                    {
                        // Spinning runs only when more than rate + 1 frames were handled in the
                        // last second (over 31 at 30 fps). It holds the loop to one full interval.
                        Thread.SpinWait(1); // 极短的自旋，防止死循环但消耗极低
                    }
                }
                // 4. 推进 tick 到下一帧的开始点
                tick0 = r_sw.Elapsed;
            }
        }
        catch { }
        // Reached on cancellation, on a false handler result, or on an exception.
        r_sw.Stop();
        cts.Dispose();
        lock (r_lock)
        {
            // A Start after Stop has already begun the next run; its flag stays set.
            if (_cts == null || _cts == cts) _isRuning = false;
        }
        cts = null;
    }

    /// <summary>
    /// 启动定时器，开始按设定帧率触发帧处理逻辑。
    /// </summary>
    /// <remarks>该方法会检查当前定时器状态，若已在运行则抛出异常。启动时会创建独立的取消令牌源，并以后台线程模式启动帧处理循环，线程优先级设为最高，确保帧率稳定性。该方法线程安全，适用于需要严格按固定帧率执行任务的场景。</remarks>
    /// <exception cref="InvalidOperationException">当定时器已在运行状态时调用 Start 方法，会抛出此异常。</exception>
    public void Start()
    {
        // An unlocked fast check. It is repeated under the lock so two concurrent Start calls
        // cannot both start a loop.
        if (_isRuning)
        {
            throw new InvalidOperationException("The current timer is running.");
        }
        CancellationTokenSource cts = null;
        lock (r_lock)
        {
            if (_isRuning)
            {
                throw new InvalidOperationException("The current timer is running.");
            }
            _isRuning = true;
            // Each run gets its own token source, captured by the thread. Stop clearing _cts
            // leaves the loop's reference intact.
            cts = _cts = new CancellationTokenSource();
        }
        // A background thread does not keep the process alive, and the highest priority reduces
        // timing jitter. It first waits for the previous run's loop to end, so two loops never
        // share the stopwatch and counters.
        var previous = _thread;
        var thread = _thread = new Thread(() => { previous?.Join(); FrameLoop(cts); }) { IsBackground = true, Priority = ThreadPriority.Highest };
        thread.Start();
    }

    /// <summary>
    /// 停止计时器并释放相关资源。
    /// </summary>
    /// <remarks>调用此方法后，计时器将停止触发帧事件，并尝试释放相关的取消令牌资源。停止操作是线程安全的，依赖内部锁机制确保并发控制。</remarks>
    public void Stop()
    {
        lock (r_lock)
        {
            if (_cts != null)
            {
                // 先置空字段，再取消并释放取消令牌源
                var cts = _cts;
                _cts = null;
                try
                {
                    cts.Cancel();
                    cts.Dispose();
                }
                catch { }
            }
            // The flag clears at once, while the loop may still be finishing its current
            // iteration.
            _isRuning = false;
        }
    }
}
