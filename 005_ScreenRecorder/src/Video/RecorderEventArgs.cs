/*
 * Carries the data of the recorder's events: a captured frame, a new record status, the peak
 * speaker and microphone volumes, and the recording time. Each value is set once by its
 * constructor.
 */
using System;
using ScreenRecorder.Imaging;

namespace ScreenRecorder.Video
{
    public class FrameUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// The frame as captured; it is valid only while the handler runs.
        /// </summary>
        public IImage Frame { get; }

        public FrameUpdatedEventArgs(IImage frame)
        {
            Frame = frame;
        }
    }

    public class RecordStatusChangedEventArgs : EventArgs
    {
        public RecordStatus Status { get; }

        public RecordStatusChangedEventArgs(RecordStatus status)
        {
            Status = status;
        }
    }

    public class RecordAudioVolumeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Filled by the recorder with the peak volumes of the render and capture audio devices.
        /// </summary>
        public float SpeakerVolume { get; }
        public float MicrophoneVolume { get; }

        public RecordAudioVolumeChangedEventArgs(float speakerVolume, float microphoneVolume)
        {
            SpeakerVolume = speakerVolume;
            MicrophoneVolume = microphoneVolume;
        }
    }

    public class TimeChangedEventArgs : EventArgs
    {
        public TimeSpan Time { get; }

        public TimeChangedEventArgs(TimeSpan time)
        {
            Time = time;
        }
    }
}
