/*
 * Exercises camera recording against the single camera the test environment lists. The tests check
 * that the camera is listed, that its preview raises 640×480 frames and leaves no ffmpeg process
 * behind, that a restarted capture still lines up its frames, and that a blank name is refused.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ScreenRecorder.FFmpeg;
using ScreenRecorder.Video;
using Xunit;

namespace ScreenRecorder.Tests
{
    public class CameraTests
    {
        public CameraTests()
        {
            // Reading TestEnv.Root first makes its setup run before any test body.
            _ = TestEnv.Root;
        }

        [Fact]
        public async Task CameraIsListedAndItsPreviewRaisesFramesOfItsSize()
        {
            var cameras = await FFmpegVideoDevicesQuery.GetAllVideoDevicesAsync();
            var camera = Assert.Single(cameras);
            Assert.Equal("Stand-in-Camera", camera);

            var recorder = ScreenRecord.CreateCameraVideoRecorder(camera);
            var frame = new TaskCompletionSource<Size>();
            recorder.FrameUpdated += (s, e) => frame.TrySetResult(new Size(e.Frame.Width, e.Frame.Height));
            await recorder.StartAsync();
            // Waits at most 15 seconds; on a timeout the recorder is still stopped, and the
            // IsCompleted check fails.
            await Task.WhenAny(frame.Task, Task.Delay(15000));
            await recorder.StopAsync();

            Assert.True(frame.Task.IsCompleted);
            Assert.Equal(new Size(640, 480), frame.Task.Result);
            Assert.Equal(RecordStatus.Ended, recorder.Status);
            // Stopping must end the ffmpeg process the recorder started.
            Assert.Empty(Process.GetProcessesByName("ffmpeg"));
        }

        [Fact]
        public async Task RestartedCaptureKeepsItsFramesWhole()
        {
            using var capture = new FFmpegCameraFrameCapture("Stand-in-Camera");
            var first = await NextFrame(capture);
            // A stop and a 500 ms pause before the second read, so the second frame comes from a
            // fresh start.
            capture.Stop();
            await Task.Delay(500);
            var second = await NextFrame(capture);

            // The test pattern's top rows never change, so a frame read from the wrong offset shows there.
            Assert.Equal(first.Take(640 * 4 * 20), second.Take(640 * 4 * 20));
        }

        static async Task<byte[]> NextFrame(FFmpegCameraFrameCapture capture)
        {
            capture.Start();
            // Polls for up to 150 × 100 ms, that is 15 seconds, until a first frame exists.
            for (var i = 0; i < 150 && capture.CurrentFrame == null; i++)
                await Task.Delay(100);
            // 640 × 480 pixels at 4 bytes each, 1,228,800 bytes.
            var bytes = new byte[640 * 480 * 4];
            capture.CopyCurrentFrameTo(bytes);
            return bytes;
        }

        [Fact]
        public void BlankCameraNameIsRefused()
        {
            // A name made only of whitespace counts as blank.
            Assert.Throws<ArgumentException>(() => ScreenRecord.CreateCameraVideoRecorder(" "));
        }
    }
}
