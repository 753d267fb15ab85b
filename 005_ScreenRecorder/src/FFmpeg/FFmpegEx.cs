/*
 * Maps codec objects to the extensions that add their FFmpeg output arguments. Each Apply takes
 * the first extension registered for the codec's exact runtime type, so a subclass of a listed
 * type finds none. When no extension matches, Apply throws NotSupportedException with the codec's
 * name in the message.
 */
using ScreenRecorder.Audio;
using ScreenRecorder.Video;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScreenRecorder.FFmpeg {

	public static class FFmpegEx {

		public static IEnumerable<IVideoCodecEx> VideoCodecExItems { get; } = new IVideoCodecEx[] {
			new H264VideoCodecEx(),
			new H264NvencVideoCodecEx(),
			new H264QsvVideoCodecEx(),
			new H264AmfVideoCodecEx(),
		};
		public static IEnumerable<IAudioCodecEx> AudioCodecExItems { get; } = new IAudioCodecEx[] {
			new AacAudioCodecEx(),
		};

		public static void Apply(this IVideoCodec codec, FFmpegOutputArgs output) {
			var ext = VideoCodecExItems.FirstOrDefault(p => p.VideoCodecType == codec.GetType());
			if (ext == null) {
				throw new NotSupportedException("Unsupported encoders " + codec.Name);
			}

			ext.Apply(codec, output);
		}

		public static void Apply(this IAudioCodec codec, FFmpegOutputArgs output) {
			var ext = AudioCodecExItems.FirstOrDefault(p => p.AudioCodecType == codec.GetType());
			if (ext == null) {
				throw new NotSupportedException("Unsupported encoders " + codec.Name);
			}

			ext.Apply(codec, output);
		}

	}

}
