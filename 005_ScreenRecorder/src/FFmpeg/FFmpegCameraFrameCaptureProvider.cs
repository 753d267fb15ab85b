/*
 * Produces camera captures for one camera name, checked as non-blank here; each
 * GetVideoFrameCapture call returns a new, unstarted FFmpegCameraFrameCapture.
 */
using ScreenRecorder.Video;
using System;

namespace ScreenRecorder.FFmpeg {

	public class FFmpegCameraFrameCaptureProvider : IVideoFrameCaptureProvider {

		private readonly string r_cameraName;

		public FFmpegCameraFrameCaptureProvider(string cameraName) {
			if (string.IsNullOrWhiteSpace(cameraName)) {
				throw new ArgumentException(nameof(cameraName));
			}

			r_cameraName = cameraName;
		}

		public IVideoFrameCapture GetVideoFrameCapture() {
			return new FFmpegCameraFrameCapture(r_cameraName);
		}

	}

}
