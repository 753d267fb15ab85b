/*
 * Holds the writer settings and copies each into a new FFmpegVideoWriter on every GetVideoWriter
 * call, so changing the provider later does not touch writers already handed out. The image
 * format, codecs and wave format are object references, so every writer shares those objects with
 * the provider.
 */
using ScreenRecorder.Audio;
using ScreenRecorder.Imaging;
using ScreenRecorder.Video;

namespace ScreenRecorder.FFmpeg
{
    /// <summary>
    /// Hands out an FFmpeg writer carrying these settings.
    /// </summary>
    public class FFmpegVideoWriterProvider : IVideoWriterProvider
    {
        public string OutputFilePath { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int? OutputWidth { get; set; }
        public int? OutputHeight { get; set; }
        public int FrameRate { get; set; }
        public int OutputFrameRate { get; set; }
        public IImageFormat ImageFormat { get; set; }
        public IVideoCodec VideoCodec { get; set; }
        public IAudioCodec AudioCodec { get; set; }
        public WaveFormat WaveFormat { get; set; }

        public IVideoWriter GetVideoWriter()
        {
            // No checks are made here; a null AudioCodec or WaveFormat passes through and makes
            // the writer record video only.
            return new FFmpegVideoWriter
            {
                OutputFilePath = OutputFilePath,
                Width = Width,
                Height = Height,
                OutputWidth = OutputWidth,
                OutputHeight = OutputHeight,
                FrameRate = FrameRate,
                OutputFrameRate = OutputFrameRate,
                ImageFormat = ImageFormat,
                VideoCodec = VideoCodec,
                AudioCodec = AudioCodec,
                WaveFormat = WaveFormat,
            };
        }
    }
}
