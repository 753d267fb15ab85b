/*
 * Reports whether ffmpeg can encode with a given encoder; any error or timeout counts as
 * unsupported, and the run is always stopped afterwards.
 */
using System;
using System.Threading.Tasks;

namespace ScreenRecorder.FFmpeg {

	public static class FFmpegVideoEncodecSupportedQuery {

		public static async Task<bool> SupportedAsync(string videoEncodec, string ext) {
			var ffmpeg = new FFmpegVideoEncodecTestTaskController(FFmpegService.Settings);
			try {
				return await ffmpeg.Test(videoEncodec, ext);
			} catch {
				return false;
			} finally {
				try {
					ffmpeg.Stop();
				} catch {
				}
			}
		}

	}

}
