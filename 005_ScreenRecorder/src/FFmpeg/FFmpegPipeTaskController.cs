/*
 * General controller that marks the run Running on its first output line; on Stop it sends q on
 * standard input and waits up to 5 seconds before the base class kills the process.
 */
namespace ScreenRecorder.FFmpeg {
	public class FFmpegPipeTaskController : FFmpegTaskController {

		public FFmpegPipeTaskController(FFmpegSettings settings) : base(settings) {
		}

		protected override void LineHandler(string line) {
			if (line == null) {
				return;
			}

			if (Status == FFmpegTaskStatus.Preparing) {
				SetRunning();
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
