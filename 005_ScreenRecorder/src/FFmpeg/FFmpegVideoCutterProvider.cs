using ScreenRecorder.Media;

namespace ScreenRecorder.FFmpeg {

	/// <summary>
	/// Returns a new cutter on each call, so each save has its own FFmpeg task.
	/// </summary>
	public class FFmpegVideoCutterProvider : IMediaCutterProvider {

		public IMediaCutter GetCutter() {
			return new FFmpegVideoCutter();
		}

	}

}
