/*
 * Maps an AMF H.264 codec's quality to a constant quantizer. It writes the codec, constant-qp rate
 * control, qp, pixel format and preset into the output arguments.
 */
using System;
using ScreenRecorder.Video;

namespace ScreenRecorder.FFmpeg
{
    public class H264AmfVideoCodecEx : IVideoCodecEx
    {
        public Type VideoCodecType => typeof(H264AmfVideoCodec);

        public void Apply(H264AmfVideoCodec codec, FFmpegOutputArgs output)
        {
            // Higher quality gives a lower qp. Quality 100 gives 1, quality 50 gives (int)17.5 + 1
            // = 18, and quality 0 gives 36. The clamp covers quality outside 0–100.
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
              .AddArg("rc", "cqp")
              .AddArg("qp", qp)
              .AddArg("pix_fmt", codec.Settings.PixelFormat)
              .AddArg("preset", codec.Settings.Preset);
        }

        void IVideoCodecEx.Apply(IVideoCodec codec, FFmpegOutputArgs output)
        {
            Apply(codec as H264AmfVideoCodec, output);
        }
    }
}
