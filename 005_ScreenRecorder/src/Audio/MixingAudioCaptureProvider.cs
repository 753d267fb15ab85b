/*
 * Stores a device list and two volume levels, and builds a new MixingAudioCapture on each
 * GetAudioCapture call. The constructors chain down to the first one: a single volume applies to
 * both speaker and microphone, and the default level is 1, meaning no volume stage.
 */
using System;
using System.Linq;

namespace ScreenRecorder.Audio
{
    public class MixingAudioCaptureProvider : IAudioCaptureProvider
    {
        private readonly AudioDeviceItem[] r_audioDevices;
        private readonly float r_speakerVolume;
        private readonly float r_microphoneVolume;

        /// <summary>
        /// Null devices are filtered and ArgumentException is thrown when none remain, so bad input
        /// fails here rather than in GetAudioCapture.
        /// </summary>
        public MixingAudioCaptureProvider(float speakerVolume, float microphoneVolume, params AudioDeviceItem[] audioDevices)
        {
            var validAudioDevices = audioDevices.Where(p => p != null).ToArray();
            if (validAudioDevices.Length == 0)
            {
                throw new ArgumentException("No valid audio device found.");
            }

            r_audioDevices = validAudioDevices;
            r_speakerVolume = speakerVolume;
            r_microphoneVolume = microphoneVolume;
        }

        public MixingAudioCaptureProvider(float volume, params AudioDeviceItem[] audioDevices)
            : this(volume, volume, audioDevices)
        {
        }

        public MixingAudioCaptureProvider(params AudioDeviceItem[] audioDevices)
            : this(1, audioDevices)
        {
        }

        public IAudioCapture GetAudioCapture()
        {
            // The volumes are assigned before the capture's Start reads them, which is why they
            // take effect.
            return new MixingAudioCapture(r_audioDevices)
            {
                SpeakerVolume = r_speakerVolume,
                MicrophoneVolume = r_microphoneVolume
            };
        }
    }
}
