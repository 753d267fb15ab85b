/*
 * Static entry points that query the system's capture capabilities and assemble recorders from
 * factory-made providers. Each query helper creates its enumerator or manager, reads it, and
 * disposes it in the same call. CreateScreenVideoRecorder builds the FFmpeg writer provider first,
 * filling in output path, source and output sizes, frame rates and codec. It then chooses the
 * image capture path and optional mixed audio. It briefly opens one capture of each kind so the
 * writer learns the real image and wave formats. Finally it hands a frame timer, the frame capture
 * provider, the audio provider and the writer provider to VideoRecorder.
 */
using ScreenRecorder.Audio;
using ScreenRecorder.Video;
using ScreenRecorder.Sys;
using ScreenRecorder.Common;
using ScreenRecorder.FFmpeg;
using ScreenRecorder.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ScreenRecorder;

/// <summary>
/// 提供用于创建和管理音频录制会话及视频设备枚举的静态方法集合。
/// </summary>
/// <remarks>ScreenRecord 类封装了与系统支持如活动音频设备查询、视频编解码器可用性检测及录屏资源配置相关的常见操作。所有方法均为静态，可直接通过类名调用，无需实例化。该类适用于需要动态检测系统音视频能力并配置录制参数的场景，如自定义录屏工具或多媒体应用开发。</remarks>
public static class ScreenRecord
{
    /// <summary>
    /// 异步检测当前系统是否支持指定的视频编解码器。
    /// </summary>
    /// <remarks>该方法通过异步方式查询 FFmpeg 是否支持所需的视频编解码器及其封装格式，适用于需要动态判断编码支持的场景。</remarks>
    /// <param name="videoCodec">要检测的视频编解码器接口实例。该参数不能为空，表示待查询的视频编解码器类型。</param>
    /// <returns>一个异步任务，其结果为一个布尔值，其中 true 表示系统支持指定的视频编解码器，false 表示不支持。</returns>
    public static Task<bool> VideoEncodecSupported(IVideoCodec videoCodec)
    {
        // The query sends both the FFmpeg encoder name and the container extension currently
        // selected in the codec settings, so changing Extension changes what is asked.
        return FFmpegVideoEncodecSupportedQuery.SupportedAsync(videoCodec.Name, videoCodec.Settings.Extension);
    }

    /// <summary>
    /// 获取当前系统连接的所有显示器信息。
    /// </summary>
    public static IEnumerable<ScreenInfo> GetAllScreens()
    {
        var screenManager = ProviderFactory.CreateScreenManagerProvider().GetScreenManager();
        try
        {
            return screenManager.GetAllScreens();
        }
        finally
        {
            // Runs in finally so the manager is released even when GetAllScreens throws.
            screenManager.TryDispose();
        }
    }

    /// <summary>
    /// 获取当前系统活跃的音频设备列表。
    /// </summary>
    /// <returns>返回一个包含所有活跃音频设备的数组。</returns>
    public static AudioDeviceItem[] GetActiveAudioDevices()
    {
        var audioDeviceEnumerator = ProviderFactory.CreateAudioDeviceEnumeratorProvider().GetAudioDeviceEnumerator();
        try
        {
            // ToArray materializes the devices before the finally block disposes the enumerator
            // that produced them.
            return audioDeviceEnumerator.GetActiveDevices().ToArray();
        }
        finally
        {
            audioDeviceEnumerator.TryDispose();
        }
    }

    /// <summary>
    /// A null, empty or whitespace outputDir falls back to settings.OutputDir; the extension
    /// already carries its dot, e.g. "clip", "D:\rec" and ".mp4" give "D:\rec\clip.mp4".
    /// </summary>
    public static string GetScreenVideoRecorderOutputPath(string videoName, RecordingSettings settings, string outputDir = null)
    {
        if (string.IsNullOrWhiteSpace(outputDir))
        {
            outputDir = settings.OutputDir;
        }
        return Path.Combine(outputDir, videoName + settings.VideoCodec.Settings.Extension);
    }

    /// <summary>
    /// 创建指定区域和设置的屏幕视频录制器实例。
    /// </summary>
    /// <remarks>方法会根据参数自动创建输出目录（如有需要），并根据所选的图像接口类型创建 DXGI 或 GDI 图像捕获，在选择了音频设备时创建混音音频捕获。</remarks>
    /// <param name="videoName">视频文件名（不包含扩展名），用于生成输出视频文件的完整路径。</param>
    /// <param name="regionProvider">区域提供者接口，用于获取屏幕录制区域。</param>
    /// <param name="settings">录制设置参数对象，包括输出目录、视频编码器、音频设备、视频尺寸、帧率、是否录制鼠标等选项。</param>
    /// <param name="outputDir">视频文件输出目录路径，默认为 null，此时取 settings.OutputDir 字段。</param>
    /// <returns>返回一个 IVideoRecorder 视频录制器实例，可用于开始、暂停和停止录制。</returns>
    public static IVideoRecorder CreateScreenVideoRecorder(string videoName, IRegionProvider regionProvider, RecordingSettings settings, string outputDir = null)
    {
        // The concrete writer provider type is needed because the settable properties below are
        // set on it.
        var provider = ProviderFactory.CreateFFmpegVideoWriterProvider() as FFmpegVideoWriterProvider;
        provider.OutputFilePath = GetScreenVideoRecorderOutputPath(videoName, settings, outputDir);
        // CreateDirectory does nothing when the directory already exists, so repeated recordings
        // into one folder are fine.
        string outputDirectory = Path.GetDirectoryName(provider.OutputFilePath);
        // 确保输出目录存在
        Directory.CreateDirectory(outputDirectory);
        // The region is read only for its bounds and disposed at once; the capture providers below
        // receive regionProvider itself and get their own region.
        var region = regionProvider.GetRegion();
        var bounds = region.GetBounds();
        region.TryDispose();
        // Width and Height are the captured source size; OutputWidth and OutputHeight come from
        // the settings and can differ from it.
        provider.Width = bounds.Size.Width;
        provider.Height = bounds.Size.Height;
        provider.OutputWidth = settings.VideoWidth;
        provider.OutputHeight = settings.VideoHeight;
        // Capture and timing run at no less than 24 fps while OutputFrameRate keeps the requested
        // rate, e.g. FrameRate 15 gives FrameRate 24 and OutputFrameRate 15, and 30 gives 30 for
        // both.
        provider.FrameRate = settings.FrameRate < 24 ? 24 : settings.FrameRate;
        provider.OutputFrameRate = settings.FrameRate;
        provider.VideoCodec = settings.VideoCodec;

        // This timer provider goes to VideoRecorder; the screen capture gets its own provider
        // below at the same rate.
        var frameTimerProvider = ProviderFactory.CreateFrameTimerProvider(provider.FrameRate);

        IImageCaptureProvider imageCaptureProvider = null;
        // Only an explicit DXGI choice uses DXGI capture; every other ImageApiType value falls to
        // GDI.
        if (settings.ImageApiType == ImageApiType.DXGI)
        {
            imageCaptureProvider = ProviderFactory.CreateDxgiImageCaptureProvider(regionProvider, settings.DrawMouse);
        }
        else
        {
            imageCaptureProvider = ProviderFactory.CreateGdiImageCaptureProvider(regionProvider, settings.DrawMouse);
        }
        var screenCaptureFrameTimerProvider = ProviderFactory.CreateFrameTimerProvider(provider.FrameRate);

        var videoFrameCaptureProvider = ProviderFactory.CreateVideoFrameCaptureProvider(screenCaptureFrameTimerProvider, imageCaptureProvider);

        IAudioCaptureProvider audioCaptureProvider = null;
        // Audio is captured only when at least one device is selected; otherwise
        // audioCaptureProvider stays null and the writer gets no AudioCodec or WaveFormat.
        if (settings.SelectedAudioDevices.Count() > 0)
        {
            audioCaptureProvider = ProviderFactory.CreateMixingAudioCaptureProvider(settings.SpeakerVolume, settings.MicrophoneVolume, settings.SelectedAudioDevices.ToArray());
        }

        if (audioCaptureProvider != null)
        {
            provider.AudioCodec = settings.AudioCodec;
            // A temporary capture is opened just to read its WaveFormat for the writer, then
            // disposed.
            var audioCapture = audioCaptureProvider.GetAudioCapture();
            provider.WaveFormat = audioCapture.WaveFormat;
            audioCapture.TryDispose();
        }

        // Same probe for the image side: the writer needs the pixel format the capturer will
        // deliver.
        var imageCapturer = imageCaptureProvider.GetImageCapture();
        provider.ImageFormat = imageCapturer.Format;
        imageCapturer.TryDispose();

        return new VideoRecorder(frameTimerProvider, videoFrameCaptureProvider, audioCaptureProvider, provider);
    }

    /// <summary>
    /// 创建指定摄像头的视频录制器实例。
    /// </summary>
    /// <remarks>该方法通过 FFmpeg 捕获摄像头画面，适用于需要录制摄像头画面的应用场景。</remarks>
    /// <param name="cameraName">摄像头名称。</param>
    /// <returns>返回一个 IVideoRecorder 接口的实例，表示摄像头录制器。</returns>
    public static IVideoRecorder CreateCameraVideoRecorder(string cameraName)
    {
        IVideoFrameCaptureProvider videoFrameCaptureProvider = ProviderFactory.CreateFFmpegCameraFrameCaptureProvider(cameraName);
        var frameTimerProvider = ProviderFactory.CreateFrameTimerProvider(30);
        // The camera recorder gets no audio provider and no writer provider, and its timer is
        // fixed at 30 fps.
        return new VideoRecorder(frameTimerProvider, videoFrameCaptureProvider, null, null);
    }

    /// <summary>
    /// 异步查询系统中所有视频设备。
    /// </summary>
    /// <returns>返回一个包含视频设备项的数组，每个设备项包含设备的 ID 和名称。</returns>
    public static async Task<VideoDeviceItem[]> QueryVideoDevicesAsync()
    {
        // Device enumeration runs on a thread-pool thread; the array is built before the
        // enumerator is disposed.
        return await Task.Run(() =>
        {
            var videoDeviceEnumeratorProvider = ProviderFactory.CreateVideoDeviceEnumeratorProvider();
            var videoDeviceEnumerator = videoDeviceEnumeratorProvider.GetVideoDeviceEnumerator();
            var devices = videoDeviceEnumerator.GetAllDevices().ToArray();
            videoDeviceEnumerator.TryDispose();
            return devices;
        });
    }
}
