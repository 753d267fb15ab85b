/*
 * Keeps the latest captured screen image for a video writer to read. The frame timer calls
 * FrameHandler on its own thread, and each tick captures an image and swaps it in under
 * r_bitmap_lock. The swap disposes the previous image, and CopyCurrentFrameTo copies under the
 * same lock, so a frame is never disposed mid-copy. Start and Stop drive the timer under a
 * separate lock, and Stop also drops the held frame.
 */
using ScreenRecorder.Common;
using ScreenRecorder.Imaging;
using System;
using System.Drawing;

namespace ScreenRecorder.Video;

/// <summary>
/// 提供视频帧捕获的核心实现类。
/// </summary>
public class VideoFrameCapture : DisposableBase, IVideoFrameCapture
{
    /// <summary>
    /// 获取当前帧的图像数据。
    /// </summary>
    public IImage CurrentFrame => _bitmap;

    private IImage _bitmap;

    /// <summary>
    /// 获取当前的图像格式信息。
    /// </summary>
    public IImageFormat Format => _imageCapturer.Format;

    /// <summary>
    /// 获取图像捕获的边界矩形，即屏幕截图或窗口截图的区域范围。
    /// </summary>
    public Rectangle Bounds => _imageCapturer.Bounds;

    private IFrameTimer _frameTimer;
    private IImageCapture _imageCapturer;

    /// <summary>
    /// 初始化 VideoFrameCapture 类的新实例，指定帧定时器提供者和图像捕获提供者。
    /// </summary>
    /// <param name="frameTimerProvider">帧定时器提供者，用于获取帧定时器实例。不能为 null。</param>
    /// <param name="imageCapturerProvider">图像捕获提供者，用于获取图像捕获实例。不能为 null。</param>
    /// <exception cref="ArgumentNullException">当 frameTimerProvider 或 imageCapturerProvider 参数为 null 时抛出。</exception>
    public VideoFrameCapture(IFrameTimerProvider frameTimerProvider, IImageCaptureProvider imageCapturerProvider)
    {
        // Timer and capturer are created once here and owned by this instance until Dispose.
        _frameTimer = frameTimerProvider?.GetFrameTimer() ?? throw new ArgumentNullException(nameof(frameTimerProvider));
        _imageCapturer = imageCapturerProvider?.GetImageCapture() ?? throw new ArgumentNullException(nameof(imageCapturerProvider));
        // The handler is attached before any Start, so the first tick already captures.
        _frameTimer.FrameHandler += FrameHandler;
    }

    private readonly object r_bitmap_lock = new();
    private bool FrameHandler(FrameInfo frameInfo)
    {
        try
        {
            var bitmap = _imageCapturer.Capture();
            UpdateCurrentFrame(bitmap);
        }
        catch { }
        // Always returning true keeps the timer loop running; a false return would end it.
        return true;
    }

    /// <summary>
    /// 线程安全更新 _bitmap 位图。
    /// </summary>
    /// <param name="bitmap">更新后的位图。</param>
    protected void UpdateCurrentFrame(IImage bitmap)
    {
        lock (r_bitmap_lock)
        {
            // The replaced image is disposed here, so callers must not keep references obtained
            // from CurrentFrame.
            _bitmap?.TryDispose();
            _bitmap = bitmap;
        }
    }

    /// <summary>
    /// 将当前帧的图像数据复制到指定的字节数组中。
    /// </summary>
    /// <param name="buffer">目标数组，长度应不小于当前图像捕获器支持的最大帧大小。</param>
    public void CopyCurrentFrameTo(byte[] buffer)
    {
        lock (r_bitmap_lock)
        {
            // With no frame yet, or after Stop, the buffer is left unchanged.
            if (_bitmap == null) return;
            _bitmap.CopyTo(buffer);
        }
    }

    private readonly object r_capturing_lock = new();
    /// <summary>
    /// 开始视频帧捕获
    /// </summary>
    public void Start()
    {
        lock (r_capturing_lock)
        {
            _frameTimer.Start();
        }
    }

    /// <summary>
    /// 停止视频帧捕获
    /// </summary>
    public void Stop()
    {
        lock (r_capturing_lock)
        {
            _frameTimer.Stop();
            // Clears the held frame after the timer is told to stop, so later copies leave the
            // buffer untouched.
            UpdateCurrentFrame(null);
        }
    }

    /// <summary>
    /// 释放由该实例使用的非托管资源。
    /// </summary>
    /// <param name="disposing">如果为 true，则同时释放托管资源和非托管资源；如果为 false，则仅释放非托管资源。</param>
    protected override void Dispose(bool disposing)
    {
        lock (r_capturing_lock)
        {
            _frameTimer?.TryDispose();
            _imageCapturer?.TryDispose();
        }

        // Runs outside r_capturing_lock and takes only r_bitmap_lock, releasing the last frame
        // after the timer and capturer are disposed.
        UpdateCurrentFrame(null);
    }
}
