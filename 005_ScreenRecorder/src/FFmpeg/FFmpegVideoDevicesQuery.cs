/*
 * Lists DirectShow video device names by running ffmpeg with -list_devices on a dummy dshow input
 * and taking the names from its log lines. GetAllVideoDevicesAsync uses a new controller for each
 * query.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ScreenRecorder.FFmpeg {
	public static class FFmpegVideoDevicesQuery {

		public static async Task<string[]> GetAllVideoDevicesAsync() {
			var ffmpeg = new FFmpegVideoDevicesQueryTaskController(FFmpegService.Settings);
			ffmpeg.EnabledOutputLogging = true;
			return await ffmpeg.QueryAsync();
		}

	}

	internal class FFmpegVideoDevicesQueryTaskController : FFmpegTaskController {

		/// <summary>
		/// Takes the text between quotes that is followed by the closing quote and " (video)", e.g.
		/// a line ending with "Cam A" (video) yields Cam A.
		/// </summary>
		private readonly Regex r_deviceRegex = new Regex(@"(?<=\"")(.*?)(?=(\""\s\(video\)))");
		public string[] AllVideoDevices {
			get => _videoDevices.ToArray();
		}
		private readonly List<string> _videoDevices = new List<string>();

		public FFmpegVideoDevicesQueryTaskController(FFmpegSettings settings) : base(settings) {
		}

		protected override void LineHandler(string line) {
			if (line == null) {
				return;
			}

			if (Status == FFmpegTaskStatus.Preparing) {
				SetRunning();
			}

			if (line.StartsWith("[dshow @")) {
				var match = r_deviceRegex.Match(line);
				if (match.Success) {
					_videoDevices.Add(match.Value);
				}
			}
		}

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

		/// <summary>
		/// A failed or timed-out run is swallowed, and the names collected up to then are returned.
		/// </summary>
		public async Task<string[]> QueryAsync() {
			_videoDevices.Clear();
			try {
				await StartAsync("-list_devices true -f dshow -i dummy");
			} catch {
			}
			return _videoDevices.ToArray();
		}

	}

}
