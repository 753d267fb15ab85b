/*
 * Controller for the camera pipe run. It marks the task Running on the first output line and takes
 * the frame size from FFmpeg's rawvideo stream description. Stop sends q on standard input and
 * waits up to 5 seconds, and then the base class kills whatever is left.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;

namespace ScreenRecorder.FFmpeg {

	public class FFmpegCameraPipeTaskController : FFmpegTaskController {

		public Size Size { get; private set; }
		private readonly Regex r_sizeRegex = new Regex("[0-9]{1,}x[0-9]{1,}");

		public FFmpegCameraPipeTaskController(FFmpegSettings settings) : base(settings) {
		}

		protected override void LineHandler(string line) {
			if (line == null) {
				return;
			}

			if (Status == FFmpegTaskStatus.Preparing) {
				SetRunning();
			}

			// Each WxH token in the line is tried; a zero width or height is skipped, and the last
			// valid match wins, e.g. a line with 640x480 sets Size to 640 by 480.
			if (line.IndexOf("Stream #0:0: Video: rawvideo", StringComparison.OrdinalIgnoreCase) >= 0) {
				var matchs = r_sizeRegex.Matches(line);
				foreach (Group item in matchs) {
					var values = item.Value.Split('x');
					var width = int.Parse(values[0]);
					if (width == 0) {
						continue;
					}
					var height = int.Parse(values[1]);
					if (height == 0) {
						continue;
					}

					Size = new Size(width, height);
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

	}

}
