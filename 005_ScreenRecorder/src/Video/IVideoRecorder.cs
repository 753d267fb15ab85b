using System;
using System.Threading.Tasks;

namespace ScreenRecorder.Video
{
    /// <summary>
    /// Video recorder.
    /// </summary>
    public interface IVideoRecorder : IFrameUpdateEventObject
    {
        /// <summary>
        /// Gets frame rate.
        /// </summary>
        int FrameRate { get; }

        /// <summary>
        /// Gets number of frames that skipped per second.
        /// </summary>
        int FrameCountPerSeconds { get; }

        /// <summary>
        /// Gets current video recording status.
        /// </summary>
        RecordStatus Status { get; }

        /// <summary>
        /// Gets caomplete exception.
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Gets recorded time.
        /// </summary>
        TimeSpan Time { get; }

        /// <summary>
        /// Gets or sets a value indicating whether record time is changed or not.
        /// </summary>
        bool EnableRaisingTimeChangedEvent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether record audio volume is changed or not.
        /// </summary>
        bool EnableRaisingAudioVolumeChanged { get; set; }

        /// <summary>
        /// Occurs when status is changed.
        /// </summary>
        event EventHandler<RecordStatusChangedEventArgs> StatusChanged;

        /// <summary>
        /// Occurs when audio volume is changed, only triggers when audio is enabled.
        /// </summary>
        event EventHandler<RecordAudioVolumeChangedEventArgs> AudioVolumeChanged;

        /// <summary>
        /// Occurs when record time is change.
        /// </summary>
        event EventHandler<TimeChangedEventArgs> TimeChanged;

        /// <summary>
        /// Start recording asynchorously.
        /// </summary>
        /// <returns>Start recording asynchronously.</returns>
        Task StartAsync();

        /// <summary>
        /// Stop recording.
        /// </summary>
        /// <returns>Task.</returns>
        Task StopAsync();

        /// <summary>
        /// Pause recording.
        /// </summary>
        void Pause();

        /// <summary>
        /// Resume recording.
        /// </summary>
        void Resume();
    }
}
