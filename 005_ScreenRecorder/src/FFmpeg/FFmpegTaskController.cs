/*
 * StartAsync launches ffmpeg with all three streams redirected and passes every stdout and stderr
 * line to Write. Write records the line, parses time= and Duration: values into Time and Duration,
 * and then hands the line to the subclass's LineHandler. Subclasses move the status from Preparing
 * to Running there; if that has not happened within PreparingTimeout, the task fails with a
 * TimeoutException and the process is killed. Otherwise the task ends when the process exits,
 * completed on exit code 0 and failed with an FFmpegException on any other code. Stop runs the
 * subclass's StopHandler and then kills what is left.
 */
using ScreenRecorder.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ScreenRecorder.FFmpeg {

	/// <summary>
	/// Runs one FFmpeg process, parses its output lines and tracks status from Unstarted through
	/// Preparing and Running to Complated or Failed.
	/// </summary>
	public abstract class FFmpegTaskController : NotifyPropertyChanged, IFFmpegTaskController {

		public Process Process { get; private set; }
		public FFmpegSettings Settings { get; private set; }
		/// <summary>
		/// Only the first 64 lines are stored; later lines still update LastLine but are not kept
		/// in Output.
		/// </summary>
		public int MaxOutputLines { get; set; } = 64;
		public TimeSpan PreparingTimeout { get; set; } = TimeSpan.FromSeconds(5);
		public event EventHandler PreparingTimeoutEvent;
		private CancellationTokenSource _preparingTimeoutCts;

		private FFmpegTaskStatus _status;
		private string _lastLine;
		private TimeSpan _time;
		private TimeSpan _duration;

		public FFmpegTaskStatus Status {
			get => _status;
			private set {
				if (Set(ref _status, value)) {
					OnStatusChangedEvent(value);
				}
			}
		}
		public event EventHandler<FFmpegTaskStatus> StatusChangedEvent;

		public string LastLine {
			get => _lastLine;
			private set => Set(ref _lastLine, value);
		}

		public string Output {
			get {
				lock (r_output) {
					return string.Join(Environment.NewLine, r_output);
				}
			}
		}

		public bool EnabledOutputLogging { get; set; }

		private readonly Regex r_timeRegex = new Regex(@"time=(\d{2}:\d{2}:\d{2}.\d{2})");
		public virtual TimeSpan Time {
			get => _time;
			protected set => Set(ref _time, value);
		}

		private readonly Regex r_durationRegex = new Regex(@"Duration:\s(\d{2}:\d{2}:\d{2}.\d{2})");
		public virtual TimeSpan Duration {
			get => _duration;
			protected set => Set(ref _duration, value);
		}

		private readonly TaskCompletionSource<bool> r_taskCompletionSource = new TaskCompletionSource<bool>();
		private readonly List<string> r_output = new List<string>();
		/// <summary>
		/// One signal for each redirected stream, stdout and stderr, given when that stream
		/// delivers its closing null line.
		/// </summary>
		private readonly CountdownEvent r_outputClosed = new CountdownEvent(2);

		public FFmpegTaskController(FFmpegSettings settings) {
			this.Settings = settings;
		}

		/// <summary>
		/// The finalizer also stops the run, so an abandoned controller ends its process.
		/// </summary>
		~FFmpegTaskController() {
			Stop();
		}

		private void OnPreparingTimeoutEvent() {
			PreparingTimeoutEvent?.Invoke(this, EventArgs.Empty);

			try {
				Process.Kill();
			} catch {
			}
		}

		private void OnStatusChangedEvent(FFmpegTaskStatus status) {
			StatusChangedEvent?.Invoke(this, status);
		}

		protected void AddNewLine(string line) {
			if (line == null) {
				return;
			}

			LastLine = line;

			// Output is filled only when EnabledOutputLogging is set, so a failure's message is
			// empty without it.
			if (EnabledOutputLogging && r_output.Count < MaxOutputLines) {
				lock (r_output) {
					r_output.Add(line);
				}

				OnPropertyChanged(nameof(Output));
			}
		}

		/// <summary>
		/// E.g. a line such as "frame= 120 ... time=00:00:04.00" sets Time to 4 s; Duration is read
		/// from any line that carries a Duration: field.
		/// </summary>
		public void Write(string line) {
			AddNewLine(line);

			if (line != null) {
				if (line.StartsWith("frame=")) {
					var timeMatch = r_timeRegex.Match(line);
					if (timeMatch.Success) {
						Time = TimeSpan.Parse(timeMatch.Groups[1].Value);
					}
				}

				var durationMatch = r_durationRegex.Match(line);
				if (durationMatch.Success) {
					Duration = TimeSpan.Parse(durationMatch.Groups[1].Value);
				}
			}

			LineHandler(line);
		}

		public async Task StartAsync(string arguments) {
			if (Process != null) {
				throw new InvalidOperationException("Already started.");
			}

			lock (this) {
				// The check is repeated inside the lock, so two concurrent calls cannot both
				// create a process.
				if (Process != null) {
					throw new InvalidOperationException("Already started.");
				}

				r_output.Clear();
				Time = TimeSpan.Zero;

				Process = new Process {
					StartInfo = new ProcessStartInfo {
						FileName = Settings.FFmpegExePath,
						Arguments = arguments,
						UseShellExecute = false,
						CreateNoWindow = true,
						RedirectStandardError = true,
						RedirectStandardInput = true,
						RedirectStandardOutput = true
					},
					EnableRaisingEvents = true
				};

				// Set before the process starts, so the preparing timer also covers start-up.
				SetPreparing();
				Process.ErrorDataReceived += Process_DataReceived;
				Process.OutputDataReceived += Process_DataReceived;
				Process.Exited += (s, e) => {
					// Exited can come before the last output lines; they are handled first.
					r_outputClosed.Wait(5000);
					var process = Process;
					// A null Process means Stop or the kill already dropped the run, which counts
					// as completed rather than failed.
					if (process == null) {
						SetComplated();
					} else if (process.ExitCode == 0) {
						SetComplated();
					} else {
						SetFailed(new FFmpegException(process.ExitCode, Output));
					}
				};
				Process.Start();
				Process.BeginOutputReadLine();
				Process.BeginErrorReadLine();
			}

			try {
				// Ends with true, or rethrows the timeout or FFmpegException; the finally kills
				// the process in every case.
				await r_taskCompletionSource.Task;
			} finally {
				KillFFmpegProcess();
			}
		}

		private void Process_DataReceived(object sender, DataReceivedEventArgs e) {
			// The lock serializes the stdout and stderr callbacks, so Write and LineHandler see
			// one line at a time.
			lock (this) {
				Write(e.Data);
			}
			if (e.Data == null) {
				r_outputClosed.Signal();
			}
		}

		protected abstract void LineHandler(string line);

		public void Stop() {
			try {
				StopHandler();
			} finally {
				KillFFmpegProcess();
			}
		}

		protected virtual void StopHandler() {

		}

		private void KillFFmpegProcess() {
			// An exited process is only dropped, since calling Kill on it would throw. The field is
			// cleared before the kill, so the exit handler sees a stopped run.
			var process = Process;
			Process = null;
			if (process == null || process.HasExited) {
				return;
			}

			process.Kill();
		}

		private void SetPreparing() {
			// Preparing can be entered only from Unstarted, Complated or Failed.
			if (Status != FFmpegTaskStatus.Unstarted && Status != FFmpegTaskStatus.Complated && Status != FFmpegTaskStatus.Failed) {
				throw new InvalidOperationException("Invalid ffmpeg task status");
			}

			Status = FFmpegTaskStatus.Preparing;
			if (_preparingTimeoutCts == null) {
				// The timer is created once; with the default 5 s it fires after 5000 ms and fails
				// the task only if the status is still Preparing, then disposes itself.
				_preparingTimeoutCts = new CancellationTokenSource((int)PreparingTimeout.TotalMilliseconds);
				_preparingTimeoutCts.Token.Register(() => {
					if (Status == FFmpegTaskStatus.Preparing) {
						r_taskCompletionSource.TrySetException(new TimeoutException("Preparation timeout."));
						OnPreparingTimeoutEvent();
					}

					_preparingTimeoutCts.Dispose();
					_preparingTimeoutCts = null;
				});
			}
		}

		protected void SetRunning() {
			// Throws unless the status is Preparing, which is why subclasses check Status before
			// calling it.
			if (Status != FFmpegTaskStatus.Preparing) {
				throw new InvalidOperationException("Invalid ffmpeg task status");
			}

			Status = FFmpegTaskStatus.Running;
		}

		private void SetComplated() {
			Status = FFmpegTaskStatus.Complated;
			// TrySet lets only the first outcome reach the awaiting caller; a later completion or
			// failure still changes Status.
			r_taskCompletionSource.TrySetResult(true);
		}

		private void SetFailed(Exception ex) {
			Status = FFmpegTaskStatus.Failed;
			r_taskCompletionSource.TrySetException(ex);
		}
	}

}
