/*
 * Applies a video codec's settings to FFmpeg output arguments. VideoCodecType names the codec type
 * it handles.
 */
using ScreenRecorder.Video;
using System;

namespace ScreenRecorder.FFmpeg
{
    public interface IVideoCodecEx
    {
        Type VideoCodecType { get; }
        void Apply(IVideoCodec codec, FFmpegOutputArgs output);
    }
}
