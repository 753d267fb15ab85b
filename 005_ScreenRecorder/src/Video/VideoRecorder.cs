using ScreenRecorder.Audio;
using ScreenRecorder.Common;
using System;
using System.Threading.Tasks;

namespace ScreenRecorder.Video;

/// <summary>
/// Records what a frame capture sees: its own frame timer hands the current frame (and the audio
/// that belongs to it) to the writer on each tick, while the capture runs on its own timer. With
/// no writer provider nothing is written and only FrameUpdated is raised.
/// </summary>
public class VideoRecorder : IVideoRecorder
{
    private readonly IFrameTimer r_frameTimer;
    private readonly IVideoFrameCapture r_videoFrameCapture;
    private readonly IAudioCapture r_audioCapture;
    private readonly IVideoWriter r_videoWriter;
    private readonly object r_frameLock = new();
    private byte[] _videoBuffer;
    private byte[] _audioBuffer;
    private bool _stopping;

    public VideoRecorder(IFrameTimerProvider frameTimerProvider, IVideoFrameCaptureProvider videoFrameCaptureProvider, IAudioCaptureProvider audioCaptureProvider, IVideoWriterProvider videoWriterProvider)
    {
        r_frameTimer = frameTimerProvider?.GetFrameTimer() ?? throw new ArgumentNullException(nameof(frameTimerProvider));
        r_videoFrameCapture = videoFrameCaptureProvider?.GetVideoFrameCapture() ?? throw new ArgumentNullException(nameof(videoFrameCaptureProvider));
        r_audioCapture = audioCaptureProvider?.GetAudioCapture();
        r_videoWriter = videoWriterProvider?.GetVideoWriter();
        r_frameTimer.FrameHandler += FrameHandler;
    }

    public int FrameRate => r_frameTimer.FrameRate;

    public int FrameCountPerSeconds => r_frameTimer.FrameCountPerSeconds;

    public RecordStatus Status { get; private set; }

    public Exception Exception { get; private set; }

    /// <summary>
    /// The recorder's timer stops while paused, so the paused span is left out.
    /// </summary>
    public TimeSpan Time { get; private set; }

    public bool EnableRaisingTimeChangedEvent { get; set; } = true;

    public bool EnableRaisingAudioVolumeChanged { get; set; } = true;

    public bool EnableRaisingFrameUpdatedEvent { get; set; } = true;

    public event EventHandler<RecordStatusChangedEventArgs> StatusChanged;

    public event EventHandler<RecordAudioVolumeChangedEventArgs> AudioVolumeChanged;

    public event EventHandler<TimeChangedEventArgs> TimeChanged;

    public event EventHandler<FrameUpdatedEventArgs> FrameUpdated;

    private void SetStatus(RecordStatus status)
    {
        Status = status;
        StatusChanged?.Invoke(this, new RecordStatusChangedEventArgs(status));
    }

    public async Task StartAsync()
    {
        if (Status != RecordStatus.Stopped)
        {
            throw new InvalidOperationException("The recorder has already been started.");
        }

        try
        {
            // Capture starts first, so the first frame written is already a captured one. Audio
            // starts with the frame timer: what it captured while the writer opened would stay
            // ahead of the video for the whole recording.
            r_videoFrameCapture.Start();
            if (r_videoWriter != null)
            {
                await r_videoWriter.OpenAsync();
                _videoBuffer = new byte[r_videoWriter.VideoFrameBytes];
                _audioBuffer = new byte[r_videoWriter.AudioBytesPerFrame];
            }

            r_audioCapture?.Start();
            r_frameTimer.Start();
            SetStatus(RecordStatus.Recording);
        }
        catch (Exception ex)
        {
            await EndAsync(ex);
        }
    }

    private bool FrameHandler(FrameInfo frameInfo)
    {
        try
        {
            lock (r_frameLock)
            {
                if (_stopping)
                {
                    return false;
                }

                if (r_videoWriter != null)
                {
                    r_videoFrameCapture.CopyCurrentFrameTo(_videoBuffer);
                    r_videoWriter.WriteVideoAsync(_videoBuffer, 0, _videoBuffer.Length).GetAwaiter().GetResult();
                    if (r_audioCapture != null)
                    {
                        var count = r_audioCapture.Read(_audioBuffer, 0, _audioBuffer.Length);
                        r_videoWriter.WriteAudioAsync(_audioBuffer, 0, count).GetAwaiter().GetResult();
                    }
                }
            }

            Time = frameInfo.Time;
            if (EnableRaisingTimeChangedEvent)
            {
                TimeChanged?.Invoke(this, new TimeChangedEventArgs(Time));
            }

            if (EnableRaisingFrameUpdatedEvent && FrameUpdated != null)
            {
                var frame = r_videoFrameCapture.CurrentFrame?.Clone();
                if (frame != null)
                {
                    FrameUpdated(this, new FrameUpdatedEventArgs(frame));
                    frame.TryDispose();
                }
            }

            if (EnableRaisingAudioVolumeChanged && r_audioCapture != null)
            {
                AudioVolumeChanged?.Invoke(this, new RecordAudioVolumeChangedEventArgs(r_audioCapture.GetPeakVolume(AudioDeviceType.Render), r_audioCapture.GetPeakVolume(AudioDeviceType.Capture)));
            }

            return true;
        }
        catch (Exception ex)
        {
            // Ending stops this timer, so it runs apart from the timer's thread.
            Task.Run(() => EndAsync(ex));
            return false;
        }
    }

    public void Pause()
    {
        if (Status != RecordStatus.Recording)
        {
            return;
        }

        r_frameTimer.Stop();
        r_audioCapture?.Stop();
        SetStatus(RecordStatus.Paused);
    }

    public void Resume()
    {
        if (Status != RecordStatus.Paused)
        {
            return;
        }

        r_audioCapture?.Start();
        r_frameTimer.Start();
        SetStatus(RecordStatus.Recording);
    }

    public Task StopAsync()
    {
        if (Status != RecordStatus.Recording && Status != RecordStatus.Paused)
        {
            return Task.CompletedTask;
        }

        return EndAsync(null);
    }

    /// <summary>
    /// Stops the timers and captures and closes the writer; ends in Ended, or in Error when an
    /// exception is given or closing fails.
    /// </summary>
    private async Task EndAsync(Exception exception)
    {
        lock (r_frameLock)
        {
            if (_stopping)
            {
                return;
            }
            _stopping = true;
        }

        r_frameTimer.Stop();
        try
        {
            r_videoFrameCapture.Stop();
            r_audioCapture?.Stop();
        }
        catch (Exception ex)
        {
            exception ??= ex;
        }

        try
        {
            if (r_videoWriter != null)
            {
                await r_videoWriter.CloseAsync();
            }
        }
        catch (Exception ex)
        {
            exception ??= ex;
        }

        r_videoFrameCapture.TryDispose();
        r_audioCapture.TryDispose();
        r_frameTimer.TryDispose();
        Exception = exception;
        SetStatus(exception == null ? RecordStatus.Ended : RecordStatus.Error);
    }
}
