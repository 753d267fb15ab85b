/*
 * Cuts a media file down to a list of time clips with one FFmpeg run whose filter graph trims each
 * clip's video and audio and joins the pieces in order. FFmpegVideoCutter holds the current run,
 * reports progress as FFmpeg's output time against the summed clip length, and on cancel stops the
 * run and deletes the partial output. FFmepgTrimTaskController builds the arguments and forwards
 * every Time update to a callback.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ScreenRecorder.Media;

namespace ScreenRecorder.FFmpeg {

	public class FFmpegVideoCutter : MediaCutterBase {

		private FFmepgTrimTaskController _ffmpegTask;

		private TimeSpan _duration;

		private void TimeChangedCallback(TimeSpan time) {
			if (_ffmpegTask == null) {
				return;
			}
			
			// The total is set once, when FFmpeg first reports the input duration: the summed clip
			// lengths, which FFmpeg's output time runs up to. E.g. 60 s with clips of 10 s and 5 s
			// gives 15 s.
			if (_duration == TimeSpan.Zero && _ffmpegTask.Duration > TimeSpan.Zero) {
			    this._duration = TimeSpan.FromMilliseconds(Clips.Sum(p => p.End.TotalMilliseconds - p.Start.TotalMilliseconds));
			}

			if (_duration > TimeSpan.Zero) {
				OnMediaCutterProgressChanged(_duration, time);
			}
		}

		public override async Task SaveAsync() {
			// A save already running is cancelled first, which also deletes its output file.
			if (_ffmpegTask != null) {
				await CancelAsync();
			}

			FFmepgTrimTaskController task = null;
			try {
				task = _ffmpegTask = new FFmepgTrimTaskController(FFmpegService.Settings);
				_ffmpegTask.TimeChangedCallback = (time) =>
					TimeChangedCallback(time);

				_duration = TimeSpan.Zero;
				await _ffmpegTask.StartAsync(InputFilePath, OutputFilePath, Clips.ToArray());

				// After success, reports the total as the elapsed time, giving a final full report
				// when a total was set.
				TimeChangedCallback(_duration);
			} finally {
				// Cleared even on failure, so a later save or cancel sees no running task; a save
				// started meanwhile keeps its own.
				if (_ffmpegTask == task) {
					_ffmpegTask = null;
					_duration = TimeSpan.Zero;
				}
			}

		}

		public override async Task CancelAsync() {
			// Runs on the thread pool because Stop can block up to 5 seconds waiting for FFmpeg to
			// exit.
			await Task.Run(() => {
				if (_ffmpegTask == null) {
					return;
				}

				try {
					_ffmpegTask.Stop();
					_ffmpegTask = null;
				} catch {

				}

				// The output file is deleted even if stopping failed.
				try {
					if (File.Exists(OutputFilePath)) {
						File.Delete(OutputFilePath);
					}
				} catch {

				}
			});
		}

	}

	internal class FFmepgTrimTaskController : FFmpegTaskController {

		public Action<TimeSpan> TimeChangedCallback { get; set; }
		/// <summary>
		/// Each Time value the base class parses from a progress line is passed on to the callback.
		/// </summary>
		public override TimeSpan Time {
			get {
				return base.Time;
			}
			protected set {
				base.Time = value;

				TimeChangedCallback?.Invoke(base.Time);
			}
		}

		public FFmepgTrimTaskController(FFmpegSettings settings) : base(settings) {
		}

		/// <summary>
		/// E.g. clips 10-20 s and 30-35 s give
		/// "[0:v]trim=start=10:end=20,setpts=PTS-STARTPTS[v0];[0:a]atrim=start=10:end=20,asetpts=PTS-STARTPTS[a0];...;[v0][a0][v1][a1]concat=n=2:v=1:a=1[outv][outa]";
		/// setpts resets each piece to start at zero, and invariant formatting keeps '.' as the
		/// decimal mark.
		/// </summary>
		public async Task StartAsync(string inputPath, string outPath, TimeClip[] clips) {
			var argsBuild = new FFmpegArgsBuilder();

			var input = argsBuild.AddInputFile(inputPath);

			var trimList = new System.Collections.Generic.List<string>();
			var concatInputList = new System.Collections.Generic.List<string>();
			for (int i = 0; i < clips.Length; i++) {
				trimList.Add(FormattableString.Invariant($@"[0:v]trim=start={clips[i].Start.TotalSeconds}:end={clips[i].End.TotalSeconds},setpts=PTS-STARTPTS[v{i}]"));
				trimList.Add(FormattableString.Invariant($@"[0:a]atrim=start={clips[i].Start.TotalSeconds}:end={clips[i].End.TotalSeconds},asetpts=PTS-STARTPTS[a{i}]"));
				concatInputList.Add($@"[v{i}][a{i}]");
			}
			var fc = $@"{string.Join(";", trimList)};{string.Join("", concatInputList)}concat=n={clips.Length}:v=1:a=1[outv][outa]";
			input.AddArg("filter_complex", fc);

			var output = argsBuild.AddOutputFile(outPath);
			output
				.AddArg("map", "[outv]")
				.AddArg("map", "[outa]")
				.Overwrite();

			await StartAsync(argsBuild.GetArgs());
		}


		protected override void LineHandler(string line) {
			if (line == null) {
				return;
			}

			if (Status == FFmpegTaskStatus.Preparing) {
				SetRunning();
			}
		}

		/// <summary>
		/// Sends q on standard input and waits up to 5 seconds; the base Stop then kills the
		/// process if it is still running.
		/// </summary>
		protected override void StopHandler() {
			base.StopHandler();

			if (Process == null) {
				return;
			}

			var input = Process.StandardInput;
			if (input.BaseStream.CanWrite) {
				input.Write("q");
				input.Flush();
			}

			Process.WaitForExit(5000);
		}

	}

}
