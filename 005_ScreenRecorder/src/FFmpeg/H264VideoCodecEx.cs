/*
 * Maps a software H.264 codec's quality to a CRF value. It writes the codec, crf, pixel format and
 * preset into the output arguments.
 */
using System;
using ScreenRecorder.Video;

namespace ScreenRecorder.FFmpeg
{
    public class H264VideoCodecEx : IVideoCodecEx
    {
        public Type VideoCodecType => typeof(H264VideoCodec);

        public void Apply(H264VideoCodec codec, FFmpegOutputArgs output)
        {
            // Lower CRF means higher quality. Quality 100 gives 1, quality 50 gives (int)17.5 + 1
            // = 18, and quality 0 gives 36. The clamp handles quality outside 0–100.
            int crf = (int)(35 * (1 - codec.Settings.Quality / 100d)) + 1;
            if (crf < 1)
            {
                crf = 1;
            }
            else if (crf > 36)
            {
                crf = 36;
            }

            output.AddArg("vcodec", codec.Name)
              .AddArg("crf", crf)
              .AddArg("pix_fmt", codec.Settings.PixelFormat)
              .AddArg("preset", codec.Settings.Preset);
        }

        void IVideoCodecEx.Apply(IVideoCodec codec, FFmpegOutputArgs output)
        {
            Apply(codec as H264VideoCodec, output);
        }
    }
}
