/*
 * Stores the FFmpeg folder, passing the ffmpeg folder beside the entry assembly as the Get
 * default; setting the folder also raises a change notice for the derived exe path.
 */
using ScreenRecorder.Common;
using System.IO;
using System.Reflection;

namespace ScreenRecorder.FFmpeg {

	public class FFmpegSettings : PropertyStore {

		public string FFmpegDirectory {
			get => Get(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ffmpeg"));
			set {
				Set(value);
				OnPropertyChanged(nameof(FFmpegExePath));
			}
		}

		public string FFmpegExePath {
			get => Path.Combine(FFmpegDirectory, "ffmpeg.exe");
		}

	}

}
