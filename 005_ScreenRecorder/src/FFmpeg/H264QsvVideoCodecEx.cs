/*
 * Maps a QSV H.264 codec's quality to an ICQ level. It writes the codec, icq rate control,
 * global_quality, pixel format and preset into the output arguments.
 */
using System;
using ScreenRecorder.Video;

namespace ScreenRecorder.FFmpeg
{
    public class H264QsvVideoCodecEx : IVideoCodecEx
    {
        public Type VideoCodecType => typeof(H264QsvVideoCodec);

        public void Apply(H264QsvVideoCodec codec, FFmpegOutputArgs output)
        {
            // The same 1–36 scale is used as for the other H.264 encoders. Quality 100 gives 1,
            // quality 50 gives 18, and quality 0 gives 36. The result is passed as global_quality.
            int qp = (int)(35 * (1 - codec.Settings.Quality / 100d)) + 1;
            if (qp < 1)
            {
                qp = 1;
            }
            else if (qp > 36)
            {
                qp = 36;
            }

            output
              .AddArg("vcodec", codec.Name)
              .AddArg("rc", "icq")
              .AddArg("global_quality", qp)
              .AddArg("pix_fmt", codec.Settings.PixelFormat)
              .AddArg("preset", codec.Settings.Preset);
        }

        void IVideoCodecEx.Apply(IVideoCodec codec, FFmpegOutputArgs output)
        {
            Apply(codec as H264QsvVideoCodec, output);
        }
    }
}
