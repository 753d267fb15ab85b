/*
 * Tests an encoder by encoding one second of black 512x512 video into a temp file with the given
 * extension, then deleting that file. The encoder counts as supported once its name has appeared
 * in a line and a progress time above zero has been parsed, on that line or a later one.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace ScreenRecorder.FFmpeg {

	internal class FFmpegVideoEncodecTestTaskController : FFmpegTaskController {

		private string _videoEncodec;
		private bool _supported;
		private bool _encoderSeen;

		public FFmpegVideoEncodecTestTaskController(FFmpegSettings settings) : base(settings) {
		}

		protected override void LineHandler(string line) {
			if (line == null) {
				return;
			}

			if (Status == FFmpegTaskStatus.Preparing) {
				SetRunning();
			}

			// The test is greater than 0, so a line that begins with the encoder name does not
			// count.
			if (line.IndexOf(_videoEncodec, StringComparison.OrdinalIgnoreCase) > 0) {
				_encoderSeen = true;
			}

			if (_encoderSeen && Time > TimeSpan.Zero) {
				_supported = true;
			}
		}

		public async Task<bool> Test(string videoEncodec, string ext) {
			_videoEncodec = videoEncodec;
			_supported = false;
			_encoderSeen = false;

			var output = Path.Combine(Path.GetTempPath(), "test" + ext);
			var args = @"-f lavfi -i color=c=black:s=512x512:d=1 -c:v {0} """ + output + @""" -y";
			this.EnabledOutputLogging = true;
			await StartAsync(string.Format(args, videoEncodec));
			try {
				File.Delete(output);
			} catch {
			}

			return _supported;
		}

	}

}
