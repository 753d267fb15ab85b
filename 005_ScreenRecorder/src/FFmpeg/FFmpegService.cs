/*
 * Holds one shared FFmpegSettings instance that every controller created here receives, so
 * changing the folder affects later runs. FFmpegExists checks for the exe file on each read.
 */
using System.IO;
using System.Threading.Tasks;

namespace ScreenRecorder.FFmpeg {

	public static class FFmpegService {

		public static FFmpegSettings Settings { get; } = new FFmpegSettings();
		public static bool FFmpegExists {
			get => File.Exists(Settings.FFmpegExePath);
		}

		public static IFFmpegTaskController CreateFFmpegPipeTask() {
			return new FFmpegPipeTaskController(Settings);
		}
		public static IFFmpegTaskController CreateFFmpegCameraPipeTask() {
			return new FFmpegCameraPipeTaskController(Settings);
		}

		public static Task<bool> QueryEncodecSupportedAsync(string videoEncodec, string ext) {
			return FFmpegVideoEncodecSupportedQuery.SupportedAsync(videoEncodec, ext);
		}

	}
}
