/*
 * Carries an FFmpeg process exit code; without a message, the message states only that code.
 */
using System;

namespace ScreenRecorder.FFmpeg {

	public class FFmpegException : Exception {

		public int ExitCode { get; }

		public FFmpegException(int exitCode, string message) : base(message) {
			this.ExitCode = exitCode;
		}
		public FFmpegException(int exitCode) : this(exitCode, $"FFmpeg Exit Code: {exitCode}") {

		}


	}

}
