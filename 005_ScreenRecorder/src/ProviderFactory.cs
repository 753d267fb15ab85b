/*
 * Builds the recorder's capture, encoding, enumeration and cutting components behind their
 * interfaces. Each method constructs a new instance on every call and passes its arguments
 * straight to the constructor. Several methods take the results of others. A region provider feeds
 * a GDI or DXGI image capture provider, and that provider together with a frame timer feeds a
 * video frame capture provider. Audio capture, device enumeration, video writing and cutting are
 * created on their own.
 */
using ScreenRecorder.Audio;
using ScreenRecorder.Imaging;
using ScreenRecorder.Media;
using ScreenRecorder.Sys;
using ScreenRecorder.Video;
using ScreenRecorder.FFmpeg;
using System;

namespace ScreenRecorder
{
    public static class ProviderFactory
    {
        public static IWindowManagerProvider CreateWindowManagerProvider()
        {
            return new WindowManagerProvider();
        }

        public static IScreenManagerProvider CreateScreenManagerProvider()
        {
            return new ScreenManagerProvider();
        }

        /// <summary>
        /// screenIndex is passed through as is, with no range check at this level.
        /// </summary>
        public static IRegionProvider CreateFullScreenRegionProvider(int screenIndex)
        {
            return new FullScreenRegionProvider(screenIndex);
        }

        public static IRegionProvider CreateAllScreenRegionProvider()
        {
            return new AllScreenRegionProvider();
        }

        public static IRegionProvider CreateWindowRegionProvider(IntPtr hwnd)
        {
            return new WindowRegionProvider(hwnd);
        }

        public static IRegionProvider CreateFixRegionProvider(System.Drawing.Rectangle bounds)
        {
            return new FixRegionProvider(bounds);
        }

        public static IFrameTimerProvider CreateFrameTimerProvider(int frameRate)
        {
            return new FrameTimerProvider(frameRate);
        }

        /// <summary>
        /// The GDI and DXGI creators take identical arguments, so a caller switches capture API
        /// only by choosing which one to call, for example from RecordingSettings.ImageApiType.
        /// </summary>
        public static IImageCaptureProvider CreateGdiImageCaptureProvider(IRegionProvider regionProvider, bool drawMouse)
        {
            return new GdiImageCaptureProvider(regionProvider, drawMouse);
        }

        public static IImageCaptureProvider CreateDxgiImageCaptureProvider(IRegionProvider regionProvider, bool drawMouse)
        {
            return new DxgiImageCaptureProvider(regionProvider, drawMouse);
        }

        /// <summary>
        /// The three overloads differ only in their volume arguments. Because of params, devices
        /// may be listed one by one or given as an array. Passing none gives an empty array, not
        /// null.
        /// </summary>
        public static IAudioCaptureProvider CreateMixingAudioCaptureProvider(float speakerVolume, float microphoneVolume, params AudioDeviceItem[] audioDevices)
        {
            return new MixingAudioCaptureProvider(speakerVolume, microphoneVolume, audioDevices);
        }

        public static IAudioCaptureProvider CreateMixingAudioCaptureProvider(float volume, params AudioDeviceItem[] audioDevices)
        {
            return new MixingAudioCaptureProvider(volume, audioDevices);
        }

        public static IAudioCaptureProvider CreateMixingAudioCaptureProvider(params AudioDeviceItem[] audioDevices)
        {
            return new MixingAudioCaptureProvider(audioDevices);
        }

        public static IAudioDeviceEnumeratorProvider CreateAudioDeviceEnumeratorProvider()
        {
            return new AudioDeviceEnumeratorProvider();
        }

        public static IVideoWriterProvider CreateFFmpegVideoWriterProvider()
        {
            return new FFmpegVideoWriterProvider();
        }

        /// <summary>
        /// Both arguments must be created first, for example with CreateFrameTimerProvider(24) and
        /// one of the image capture creators over a region provider.
        /// </summary>
        public static IVideoFrameCaptureProvider CreateVideoFrameCaptureProvider(IFrameTimerProvider frameTimerProvider, IImageCaptureProvider imageCaptureProvider)
        {
            return new VideoFrameCaptureProvider(frameTimerProvider, imageCaptureProvider);
        }

        /// <summary>
        /// Camera frames come from a device chosen by name, so this path uses no frame timer or
        /// region provider.
        /// </summary>
        public static IVideoFrameCaptureProvider CreateFFmpegCameraFrameCaptureProvider(string cameraName)
        {
            return new FFmpegCameraFrameCaptureProvider(cameraName);
        }

        public static IVideoDeviceEnumeratorProvider CreateVideoDeviceEnumeratorProvider()
        {
            return new VideoDeviceEnumeratorProvider();
        }

        public static IMediaCutterProvider CreateVideoCutterProvider()
        {
            return new FFmpegVideoCutterProvider();
        }
    }
}
