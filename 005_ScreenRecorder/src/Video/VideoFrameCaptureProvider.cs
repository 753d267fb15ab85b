using ScreenRecorder.Imaging;
using System;

namespace ScreenRecorder.Video;

/// <summary>
/// 提供视频帧捕获的提供者类，用于获取帧捕获接口实例。
/// </summary>
public class VideoFrameCaptureProvider : IVideoFrameCaptureProvider
{
    private readonly IFrameTimerProvider _frameTimerProvider;
    private readonly IImageCaptureProvider _imageCaptureProvider;

    /// <summary>
    /// 初始化 VideoFrameCaptureProvider 类的新实例。
    /// </summary>
    /// <param name="frameTimerProvider">帧定时器提供者，用于管理帧捕获的时间间隔。不能为 null</param>
    /// <param name="imageCapturerProvider">图像捕获提供者，用于提供图像捕获功能。不能为 null</param>
    /// <exception cref="ArgumentNullException">当 frameTimerProvider 或 imageCapturerProvider 参数为 null 时抛出。</exception>
    public VideoFrameCaptureProvider(IFrameTimerProvider frameTimerProvider, IImageCaptureProvider imageCapturerProvider)
    {
        // Providers are stored rather than instances, so each capture obtained later builds its
        // own timer and capturer.
        _frameTimerProvider = frameTimerProvider ?? throw new ArgumentNullException(nameof(frameTimerProvider));
        _imageCaptureProvider = imageCapturerProvider ?? throw new ArgumentNullException(nameof(imageCapturerProvider));
    }

    /// <summary>
    /// 获取一个视频帧捕获接口实例，该实例可用于从视频流中提取帧图像。
    /// </summary>
    /// <remarks>每次调用该方法都会创建一个新的VideoFrameCapture实例，因此需要注意资源管理。</remarks>
    /// <returns>返回一个IVideoFrameCapture接口的实例，用于捕获视频帧。</returns>
    public IVideoFrameCapture GetVideoFrameCapture()
    {
        // Every call builds a separate timer and image capture, and the caller must dispose each
        // one returned.
        return new VideoFrameCapture(_frameTimerProvider, _imageCaptureProvider);
    }
}
