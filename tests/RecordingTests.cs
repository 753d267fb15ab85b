/*
 * Records the full screen, fixed regions and raw frames through the library and checks the files
 * with ffprobe: output size, frame rate and duration, the order of statuses across pause and
 * resume, the Error status after an encoder failure, cursor drawing in GDI capture, and the
 * arguments and byte counts of a writer that takes audio on a second pipe. Each recorder comes
 * from Create, so its file lands in _dir as the given name plus the default .mp4 extension. The
 * timings rest on real delays, so every duration check allows a wide range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using ScreenRecorder.Imaging;
using ScreenRecorder.Video;
using Xunit;

namespace ScreenRecorder.Tests
{
    public class RecordingTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test writes into its own directory.
        /// </summary>
        readonly string _dir = TestEnv.NewDir();

        IVideoRecorder Create(string name, Sys.IRegionProvider region, RecordingSettings settings)
        {
            return ScreenRecord.CreateScreenVideoRecorder(name, region, settings, _dir);
        }

        [Fact]
        public async Task FullScreenRecordingPlaysAtTheScreenSize()
        {
            var recorder = Create("full", ProviderFactory.CreateFullScreenRegionProvider(0), new RecordingSettings());
            await recorder.StartAsync();
            await Task.Delay(2000);
            await recorder.StopAsync();

            Assert.Equal(RecordStatus.Ended, recorder.Status);
            var file = Path.Combine(_dir, "full.mp4");
            Assert.InRange(TestEnv.Duration(file), 1.5, 2.6);
            // The display is expected to be 1280x720, and a full-screen recording keeps that size;
            // ffprobe prints width and height on separate lines.
            Assert.Equal("1280\n720", TestEnv.Probe(file, "stream=width,height"));
        }

        [Fact]
        public async Task FixedRegionTakesTheOutputSizeAndFrameRate()
        {
            // The output size overrides the 320x240 region, so the file is expected at 160x120 and
            // 15 frames per second.
            var settings = new RecordingSettings { VideoWidth = 160, VideoHeight = 120, FrameRate = 15 };
            var recorder = Create("region", ProviderFactory.CreateFixRegionProvider(new Rectangle(10, 20, 320, 240)), settings);
            await recorder.StartAsync();
            await Task.Delay(1500);
            await recorder.StopAsync();

            var file = Path.Combine(_dir, "region.mp4");
            Assert.Equal("160\n120\n15/1", TestEnv.Probe(file, "stream=width,height,r_frame_rate"));
        }

        [Fact]
        public async Task OddSizedRegionRecordsAtTheEvenSizeBelow()
        {
            // A 321x241 region is recorded at 320x240, each side rounded down to the even number
            // below.
            var recorder = Create("odd-region", ProviderFactory.CreateFixRegionProvider(new Rectangle(10, 10, 321, 241)), new RecordingSettings());
            await recorder.StartAsync();
            await Task.Delay(1000);
            await recorder.StopAsync();

            Assert.Equal(RecordStatus.Ended, recorder.Status);
            Assert.Equal("320\n240", TestEnv.Probe(Path.Combine(_dir, "odd-region.mp4"), "stream=width,height"));
        }

        [Fact]
        public async Task PauseLeavesItsSpanOutAndStatusesComeInOrder()
        {
            var recorder = Create("paused", ProviderFactory.CreateFixRegionProvider(new Rectangle(0, 0, 320, 240)), new RecordingSettings());
            var statuses = new List<RecordStatus>();
            recorder.StatusChanged += (s, e) => statuses.Add(e.Status);
            var times = 0;
            recorder.TimeChanged += (s, e) => times++;
            var wall = Stopwatch.StartNew();

            await recorder.StartAsync();
            await Task.Delay(1500);
            recorder.Pause();
            await Task.Delay(2000);
            recorder.Resume();
            await Task.Delay(1500);
            await recorder.StopAsync();
            wall.Stop();

            // StatusChanged fires once for each transition, so Start, Pause, Resume and Stop give
            // exactly these four statuses in this order.
            Assert.Equal(new[] { RecordStatus.Recording, RecordStatus.Paused, RecordStatus.Recording, RecordStatus.Ended }, statuses.ToArray());
            Assert.True(times > 0);
            // With delays of 1.5 s, 2 s paused and 1.5 s, Time should be about 3 s, and the file
            // should be shorter than the wall-clock time by roughly the 2-second pause.
            Assert.InRange(recorder.Time.TotalSeconds, 2.5, 3.5);
            var duration = TestEnv.Duration(Path.Combine(_dir, "paused.mp4"));
            Assert.InRange(wall.Elapsed.TotalSeconds - duration, 1.5, 3.0);
        }

        [Fact]
        public async Task ResumingRightAfterPauseKeepsRecording()
        {
            var recorder = Create("resumed", ProviderFactory.CreateFixRegionProvider(new Rectangle(0, 0, 320, 240)), new RecordingSettings());
            await recorder.StartAsync();
            await Task.Delay(1000);
            recorder.Pause();
            // A Pause followed at once by Resume must not drop the later second, so Time stays
            // near 2 s.
            recorder.Resume();
            await Task.Delay(1000);
            await recorder.StopAsync();

            Assert.InRange(recorder.Time.TotalSeconds, 1.6, 2.4);
        }

        [Fact]
        public void TimerWaitReturnsWhenTheDelayIsRefused()
        {
            using var timer = new HighPrecisionTimer();
            // Running Wait(0) on a task bounded by 2 s turns a hang into a failed assertion, not a
            // stuck test run.
            Assert.True(Task.Run(() => timer.Wait(0)).Wait(2000));
        }

        [Fact]
        public async Task WriterFailureEndsInError()
        {
            // libx264 refuses an odd width.
            var settings = new RecordingSettings { VideoWidth = 161, VideoHeight = 120 };
            var recorder = Create("odd", ProviderFactory.CreateFixRegionProvider(new Rectangle(0, 0, 320, 240)), settings);
            await recorder.StartAsync();
            // Polls for up to 10 s (100 steps of 100 ms) until the status leaves Recording;
            // StopAsync must then leave Error and keep the exception.
            for (var i = 0; i < 100 && recorder.Status == RecordStatus.Recording; i++)
                await Task.Delay(100);
            await recorder.StopAsync();

            Assert.Equal(RecordStatus.Error, recorder.Status);
            Assert.NotNull(recorder.Exception);
        }

        [Fact]
        public void GdiCaptureDrawsTheCursorWhenAsked()
        {
            // The cursor at (100,100) lies inside the 64x64 region starting at (80,80), so drawing
            // it changes the bytes; the region at (400,400) does not contain it, so there the flag
            // must make no difference.
            Cursor.Position = new Point(100, 100);
            var region = ProviderFactory.CreateFixRegionProvider(new Rectangle(80, 80, 64, 64));
            var with = Capture(ProviderFactory.CreateGdiImageCaptureProvider(region, true));
            var without = Capture(ProviderFactory.CreateGdiImageCaptureProvider(region, false));

            Assert.NotEqual(without, with);

            var away = ProviderFactory.CreateFixRegionProvider(new Rectangle(400, 400, 64, 64));
            Assert.Equal(Capture(ProviderFactory.CreateGdiImageCaptureProvider(away, false)), Capture(ProviderFactory.CreateGdiImageCaptureProvider(away, true)));
        }

        [Fact]
        public void WriterTakesAudioFromASecondPipeOnlyWithFormatAndCodec()
        {
            var writer = new FFmpeg.FFmpegVideoWriter
            {
                OutputFilePath = "out.mp4", Width = 320, Height = 240, FrameRate = 24,
                ImageFormat = new Rgb32ImageFormat(), VideoCodec = new Video.H264VideoCodec(),
                WaveFormat = new Audio.WaveFormat(48000, 16, 2),
            };
            // Without AudioCodec, the audio pipe is left out of the arguments and
            // AudioBytesPerFrame is 0, even though WaveFormat is set.
            Assert.DoesNotContain("audio", writer.GetArgs("video", "audio"));
            Assert.Equal(0, writer.AudioBytesPerFrame);

            writer.AudioCodec = new Audio.AacAudioCodec();
            var args = writer.GetArgs("video", "audio");
            // Both inputs are named pipes: video as raw rgb32 at the set size and rate, audio as
            // s16le at the wave format's rate and channel count, and no -s scaling option follows.
            Assert.StartsWith("-f rawvideo -pix_fmt rgb32 -video_size 320x240 -framerate 24 -probesize 32 -analyzeduration 0 -i \"\\\\.\\pipe\\video\" -f s16le -ar 48000 -ac 2 -thread_queue_size 1024 -probesize 32 -analyzeduration 0 -i \"\\\\.\\pipe\\audio\" -vcodec libx264", args);
            Assert.Contains("-acodec aac", args);
            Assert.DoesNotContain(" -s ", args);
            // 48000 samples per second divided by 24 frames per second gives 2000 samples per
            // frame, and 2 channels of 2 bytes make 8000 bytes.
            Assert.Equal(8000, writer.AudioBytesPerFrame);
        }

        [Fact]
        public async Task WriterWithAudioRecordsBothStreams()
        {
            var writer = new FFmpeg.FFmpegVideoWriter
            {
                OutputFilePath = Path.Combine(_dir, "audio.mp4"), Width = 320, Height = 240, FrameRate = 24,
                ImageFormat = new Rgb32ImageFormat(), VideoCodec = new Video.H264VideoCodec(),
                WaveFormat = new Audio.WaveFormat(48000, 16, 2), AudioCodec = new Audio.AacAudioCodec(),
            };
            var open = writer.OpenAsync();
            // Comparing with Same makes an OpenAsync that takes longer than 15 s fail the test,
            // not hang it.
            Assert.Same(open, await Task.WhenAny(open, Task.Delay(15000)));
            await open;
            // The video frames stay all zero; only their count matters for the duration.
            var frame = new byte[writer.VideoFrameBytes];
            var audio = new byte[writer.AudioBytesPerFrame];
            // 48 frames at 24 fps give 2 s, the length both streams are expected to have.
            for (var n = 0; n < 48; n++)
            {
                for (var i = 0; i < audio.Length / 4; i++)
                {
                    // A 440 Hz tone at amplitude 8000; indexing by n times the samples per frame
                    // plus i keeps the phase continuous across frames, and each 4-byte stereo
                    // sample gets the same little-endian 16-bit value in both channels.
                    var sample = (short)(8000 * Math.Sin(2 * Math.PI * 440 * (n * audio.Length / 4 + i) / 48000.0));
                    audio[4 * i] = audio[4 * i + 2] = (byte)sample;
                    audio[4 * i + 1] = audio[4 * i + 3] = (byte)(sample >> 8);
                }
                await writer.WriteVideoAsync(frame, 0, frame.Length);
                await writer.WriteAudioAsync(audio, 0, audio.Length);
            }
            await writer.CloseAsync();

            var video = double.Parse(TestEnv.Probe(writer.OutputFilePath, "stream=duration"), System.Globalization.CultureInfo.InvariantCulture);
            // The first probe uses the default stream v:0 and the second selects a:0, so the video
            // and audio lengths are measured separately.
            var sound = double.Parse(TestEnv.Probe(writer.OutputFilePath, "stream=duration", "a:0"), System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(video, 1.9, 2.1);
            Assert.InRange(sound, 1.9, 2.1);
        }

        /// <summary>
        /// Copies the captured image into an array so that two captures can be compared by content.
        /// </summary>
        static byte[] Capture(IImageCaptureProvider provider)
        {
            var capture = provider.GetImageCapture();
            var image = capture.Capture();
            var bytes = new byte[image.Length];
            image.CopyTo(bytes);
            return bytes;
        }
    }
}
