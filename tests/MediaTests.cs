/*
 * Runs the video cutter end to end on clips generated by TestEnv, each test in its own new
 * temporary directory. One test saves two clips, then checks the joined duration and the progress
 * events. The other cancels a long save once progress has started and checks that the partial
 * output file is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ScreenRecorder.Media;
using Xunit;

namespace ScreenRecorder.Tests
{
    public class MediaTests
    {
        [Fact]
        public async Task CutterKeepsTheClipsAndReportsProgress()
        {
            var dir = TestEnv.NewDir();
            var cutter = ProviderFactory.CreateVideoCutterProvider().GetCutter();
            cutter.InputFilePath = TestEnv.MakeVideo(dir, 6);
            cutter.OutputFilePath = Path.Combine(dir, "cut.mp4");
            cutter.AddClip(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1));
            // Clips of 1 s and 1.5 s sum to 2.5 s, which is both the expected output length (2.3
            // to 2.7 s allowed) and the Total that every progress event must report.
            cutter.AddClip(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(4.5));
            var progress = new List<MediaCutterProgressChangedEventArgs>();
            cutter.MediaCutterProgressChanged += (s, e) => progress.Add(e);

            await cutter.SaveAsync();

            Assert.InRange(TestEnv.Duration(cutter.OutputFilePath), 2.3, 2.7);
            Assert.NotEmpty(progress);
            // The last event has to show completion, with Current equal to Total.
            Assert.Equal(progress[progress.Count - 1].Total, progress[progress.Count - 1].Current);
            Assert.All(progress, p => Assert.Equal(TimeSpan.FromSeconds(2.5), p.Total));
        }

        [Fact]
        public async Task CancelDuringSaveRemovesThePartialOutput()
        {
            var dir = TestEnv.NewDir();
            var cutter = ProviderFactory.CreateVideoCutterProvider().GetCutter();
            // A 60-second 1280x720 input cut to a 50-second clip keeps the save running long
            // enough to cancel it partway.
            cutter.InputFilePath = TestEnv.MakeVideo(dir, 60, "1280x720");
            cutter.OutputFilePath = Path.Combine(dir, "cut.mp4");
            cutter.AddClip(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(50));
            var started = new TaskCompletionSource<bool>();
            cutter.MediaCutterProgressChanged += (s, e) => started.TrySetResult(true);

            var save = cutter.SaveAsync();
            // Waits at most 30 s for the first progress event; the output file has to exist at
            // that point, so its absence after cancelling shows it was removed.
            await Task.WhenAny(started.Task, Task.Delay(30000));
            Assert.True(started.Task.IsCompleted && File.Exists(cutter.OutputFilePath));
            await cutter.CancelAsync();
            // WhenAny neither throws if save faults on cancel nor waits longer than 10 s if save
            // never completes.
            await Task.WhenAny(save, Task.Delay(10000));

            Assert.False(File.Exists(cutter.OutputFilePath));
        }
    }
}
