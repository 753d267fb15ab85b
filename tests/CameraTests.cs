using System;
using System.Diagnostics;
using System.Drawing;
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
            await Task.WhenAny(frame.Task, Task.Delay(15000));
            await recorder.StopAsync();

            Assert.True(frame.Task.IsCompleted);
            Assert.Equal(new Size(640, 480), frame.Task.Result);
            Assert.Equal(RecordStatus.Ended, recorder.Status);
            Assert.Empty(Process.GetProcessesByName("ffmpeg"));
        }

        [Fact]
        public void BlankCameraNameIsRefused()
        {
            Assert.Throws<ArgumentException>(() => ScreenRecord.CreateCameraVideoRecorder(" "));
        }
    }
}
