/*
 * Applies an audio codec's settings to FFmpeg output arguments. AudioCodecType names the codec
 * type it handles.
 */
using ScreenRecorder.Audio;
using System;

namespace ScreenRecorder.FFmpeg
{
    public interface IAudioCodecEx
    {
        Type AudioCodecType { get; }
        void Apply(IAudioCodec codec, FFmpegOutputArgs output);
    }
}
