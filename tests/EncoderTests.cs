/*
 * Checks the encoder layer against a real ffmpeg: which video encoders the probe reports, how each
 * codec turns its Quality setting into command-line options, which preset, extension and
 * pixel-format values the settings accept, that an unknown codec is refused, and how a pipe task
 * fails. Args builds an output entry for out.mp4, lets a codec add its options and returns the
 * rendered string, so most checks compare text and do not run ffmpeg. The constructor reads
 * TestEnv.Root, whose initializer sets the FFmpeg directory before any test body runs.
 */
using System;
using System.Threading.Tasks;
using ScreenRecorder.Audio;
using ScreenRecorder.FFmpeg;
using ScreenRecorder.Video;
using Xunit;

namespace ScreenRecorder.Tests
{
    public class EncoderTests
    {
        public EncoderTests()
        {
            // Reading Root runs its one-time initializer, which sets
            // FFmpegService.Settings.FFmpegDirectory; without it the probe and pipe tests would
            // not use the repository's ffmpeg directory.
            _ = TestEnv.Root;
        }

        [Fact]
        public async Task ProbeFindsLibx264AndNotAMissingEncoderAndSettingsSelectIt()
        {
            Assert.True(await ScreenRecord.VideoEncodecSupported(new H264VideoCodec()));
            // An encoder that is absent must probe as unsupported, or the settings could choose a
            // codec that fails once recording starts.
            Assert.False(await ScreenRecord.VideoEncodecSupported(new H264AmfVideoCodec()));

            var settings = new RecordingSettings();
            // The probe results decide VideoCodec; with libx264 present and the AMF encoder
            // absent, the expected choice is libx264.
            await settings.UpdateHardwareAccelerationInfoAsync();
            Assert.Equal("libx264", settings.VideoCodec.Name);
        }

        /// <summary>
        /// The codec's Apply adds its options to the output entry, and GetArgs renders them with
        /// the quoted file name last, as the expected strings show.
        /// </summary>
        static string Args(Action<FFmpegOutputArgs> apply)
        {
            var output = new FFmpegArgsBuilder().AddOutputFile("out.mp4");
            apply(output);
            return output.GetArgs();
        }

        [Fact]
        public void QualityMapsToCrfQpAndBitrate()
        {
            var x264 = new H264VideoCodec();
            x264.Settings.Quality = 100;
            // Quality 100 maps to CRF 1 and Quality 50 to CRF 18; the trailing space in the
            // Contains check keeps a longer value such as 180 from matching.
            Assert.Equal("-vcodec libx264 -crf 1 -pix_fmt yuv420p -preset fast \"out.mp4\"", Args(x264.Apply));
            x264.Settings.Quality = 50;
            Assert.Contains("-crf 18 ", Args(x264.Apply));

            var nvenc = new H264NvencVideoCodec();
            nvenc.Settings.Quality = 0;
            // For NVENC, Quality 0 selects constant-QP rate control at QP 36.
            Assert.Contains("-rc constqp -qp 36 ", Args(nvenc.Apply));

            var qsv = new H264QsvVideoCodec();
            qsv.Settings.Quality = 50;
            Assert.Contains("-global_quality", Args(qsv.Apply));

            var aac = new AacAudioCodec();
            aac.Settings.Quality = 50;
            // For AAC, Quality becomes an audio bitrate: 50 gives 192k and 100 gives 512k, with
            // -strict -2 placed after the codec name.
            Assert.Equal("-acodec aac -strict -2 -b:a 192k \"out.mp4\"", Args(aac.Apply));
            aac.Settings.Quality = 100;
            Assert.Contains("-b:a 512k", Args(aac.Apply));
        }

        [Fact]
        public void PresetExtensionAndPixelFormatKeepOnlyAllowedValues()
        {
            var settings = new H264Settings();
            Assert.Equal("fast", settings.Preset);
            // A value outside the allowed list is ignored and the previous value stays: veryslow
            // is dropped, while ultrafast is taken.
            settings.Preset = "veryslow";
            Assert.Equal("fast", settings.Preset);
            settings.Preset = "ultrafast";
            Assert.Equal("ultrafast", settings.Preset);

            Assert.Equal(".mp4", settings.Extension);
            settings.Extension = ".wmv";
            Assert.Equal(".mp4", settings.Extension);
            // .MKV is accepted although .wmv is not, so the extension check ignores case.
            settings.Extension = ".MKV";
            Assert.Equal(".MKV", settings.Extension);

            settings.PixelFormat = "rgb24";
            Assert.Equal("yuv420p", settings.PixelFormat);
            settings.PixelFormat = "yuv444p";
            Assert.Equal("yuv444p", settings.PixelFormat);

            var recording = new RecordingSettings { OutputDir = "/videos" };
            recording.VideoCodec.Settings.Extension = ".mkv";
            // The extension set through VideoCodec.Settings reaches the path builder, which joins
            // OutputDir, the name and the extension into /videos/clip.mkv.
            Assert.Equal("/videos/clip.mkv", ScreenRecord.GetScreenVideoRecorderOutputPath("clip", recording, " "));
        }

        /// <summary>
        /// No Apply is declared here, so the call in the test resolves to one supplied for
        /// IVideoCodec, and it must throw NotSupportedException for the name unknown.
        /// </summary>
        class UnknownCodec : IVideoCodec
        {
            public string Name => "unknown";
            public string FriendlyName => "Unknown";
            public IVideoCodecSettings Settings { get; } = new H264Settings();
        }

        [Fact]
        public void UnsupportedCodecIsRefused()
        {
            Assert.Throws<NotSupportedException>(() => Args(new UnknownCodec().Apply));
        }

        [Fact]
        public async Task TaskFailsWhenFFmpegStaysSilentOrExitsWithAnError()
        {
            var silent = FFmpegService.CreateFFmpegPipeTask();
            silent.PreparingTimeout = TimeSpan.FromSeconds(1);
            // A quiet ffmpeg (-loglevel quiet) that reads its 20-second source in real time (-re)
            // prints nothing within the one-second PreparingTimeout, so StartAsync times out;
            // Process is expected to be null afterwards.
            await Assert.ThrowsAsync<TimeoutException>(() => silent.StartAsync("-nostdin -loglevel quiet -re -f lavfi -i testsrc=duration=20 -f null -"));
            Assert.Null(silent.Process);

            var failing = FFmpegService.CreateFFmpegPipeTask();
            // A missing input makes ffmpeg exit with a non-zero code; the exception carries that
            // code and Status ends as Failed.
            var ex = await Assert.ThrowsAsync<FFmpegException>(() => failing.StartAsync("-i /nonexistent/input.mp4 -f null -"));
            Assert.NotEqual(0, ex.ExitCode);
            Assert.Equal(FFmpegTaskStatus.Failed, failing.Status);
        }
    }
}
