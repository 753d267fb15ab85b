using ScreenRecorder.Audio;
using ScreenRecorder.Imaging;
using ScreenRecorder.Video;
using System;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace ScreenRecorder.FFmpeg
{
    /// <summary>
    /// Writes raw frames (and PCM audio) through named pipes into an FFmpeg process that encodes
    /// the output file.
    /// </summary>
    public class FFmpegVideoWriter : IVideoWriter
    {
        public string OutputFilePath { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int? OutputWidth { get; set; }
        public int? OutputHeight { get; set; }
        public int FrameRate { get; set; }
        public int OutputFrameRate { get; set; }
        public IImageFormat ImageFormat { get; set; }
        public IVideoCodec VideoCodec { get; set; }
        public IAudioCodec AudioCodec { get; set; }
        public WaveFormat WaveFormat { get; set; }

        public int VideoFrameBytes => ImageFormat.GetLength(Width, Height);

        /// <summary>
        /// The audio of one video frame, whole samples only: 48 kHz 16-bit stereo at 24 fps gives 8000.
        /// </summary>
        public int AudioBytesPerFrame => HasAudio ? WaveFormat.AverageBytesPerSecond / FrameRate / WaveFormat.BlockAlign * WaveFormat.BlockAlign : 0;

        public bool IsConnected { get; private set; }

        public Exception Exception { get; private set; }

        private bool HasAudio => WaveFormat != null && AudioCodec != null;

        private IFFmpegTaskController _ffmpegTaskController;
        private Task _ffmpegTask;
        private NamedPipeServerStream _videoPipe;
        private NamedPipeServerStream _audioPipe;
        private Task _audioConnection;

        /// <summary>
        /// Each pipe input is probed from its first bytes only. Until the encoder's first packet
        /// FFmpeg reads video ahead of audio, so the audio input queues enough packets that its
        /// writes never wait on the video.
        /// </summary>
        public string GetArgs(string videoPipeName, string audioPipeName)
        {
            var builder = new FFmpegArgsBuilder();
            builder.AddInputPipe(videoPipeName)
                .SetFormat("rawvideo")
                .AddArg("pix_fmt", ImageFormat.PixelFormat)
                .AddArg("video_size", $"{Width}x{Height}")
                .AddArg("framerate", FrameRate.ToString())
                .AddArg("probesize", "32")
                .AddArg("analyzeduration", "0");
            if (HasAudio)
            {
                var sampleFormat = WaveFormat.Encoding == WaveFormatEncoding.Float ? "f" : "s";
                builder.AddInputPipe(audioPipeName)
                    .SetFormat($"{sampleFormat}{WaveFormat.BitsPerSample}le")
                    .AddArg("ar", WaveFormat.SampleRate.ToString())
                    .AddArg("ac", WaveFormat.Channels.ToString())
                    .AddArg("thread_queue_size", "1024")
                    .AddArg("probesize", "32")
                    .AddArg("analyzeduration", "0");
            }

            var output = builder.AddOutputFile(OutputFilePath);
            VideoCodec.Apply(output);
            if (HasAudio)
            {
                AudioCodec.Apply(output);
            }
            if (OutputWidth != null || OutputHeight != null)
            {
                output.AddArg("s", $"{OutputWidth ?? Width}x{OutputHeight ?? Height}");
            }
            if (OutputFrameRate > 0)
            {
                output.AddArg("r", OutputFrameRate);
            }
            output.Overwrite();
            return builder.GetArgs();
        }

        public async Task OpenAsync()
        {
            var videoPipeName = $"video-{Guid.NewGuid()}";
            var audioPipeName = $"audio-{Guid.NewGuid()}";
            try
            {
                // The pipes exist before FFmpeg starts, so FFmpeg can open them as its inputs.
                _videoPipe = new NamedPipeServerStream(videoPipeName, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, VideoFrameBytes);
                var connection = _videoPipe.WaitForConnectionAsync();
                if (HasAudio)
                {
                    // FFmpeg opens its inputs in turn: the audio pipe only after it has read the
                    // first video frame, so the first audio write waits for it.
                    _audioPipe = new NamedPipeServerStream(audioPipeName, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, AudioBytesPerFrame);
                    _audioConnection = _audioPipe.WaitForConnectionAsync();
                }

                _ffmpegTaskController = FFmpegService.CreateFFmpegPipeTask();
                _ffmpegTaskController.EnabledOutputLogging = true;
                _ffmpegTask = _ffmpegTaskController.StartAsync(GetArgs(videoPipeName, audioPipeName));

                // FFmpeg ending before it has opened the video pipe is a failure to open.
                await Task.WhenAny(connection, _ffmpegTask);
                if (!connection.IsCompleted)
                {
                    await _ffmpegTask;
                    throw new FFmpegException(0, _ffmpegTaskController.Output);
                }
                await connection;
                IsConnected = true;
            }
            catch (Exception ex)
            {
                Exception = ex;
                Release();
                throw;
            }
        }

        public Task WriteVideoAsync(byte[] buffer, int offset, int length)
        {
            return WriteAsync(_videoPipe, buffer, offset, length);
        }

        public async Task WriteAudioAsync(byte[] buffer, int offset, int length)
        {
            await Task.WhenAny(_audioConnection, _ffmpegTask);
            await WriteAsync(_audioPipe, buffer, offset, length);
        }

        private async Task WriteAsync(NamedPipeServerStream pipe, byte[] buffer, int offset, int length)
        {
            try
            {
                await pipe.WriteAsync(buffer, offset, length);
            }
            catch (Exception ex)
            {
                Exception = ex;
                throw;
            }
        }

        /// <summary>
        /// Closing the pipes ends FFmpeg's inputs; FFmpeg then finishes the file and exits.
        /// </summary>
        public async Task CloseAsync()
        {
            IsConnected = false;
            _videoPipe?.Dispose();
            _audioPipe?.Dispose();
            try
            {
                if (_ffmpegTask != null)
                {
                    await _ffmpegTask;
                }
            }
            catch (Exception ex)
            {
                Exception = ex;
                throw;
            }
            finally
            {
                Release();
            }
        }

        private void Release()
        {
            IsConnected = false;
            _videoPipe?.Dispose();
            _audioPipe?.Dispose();
            _ffmpegTaskController?.Stop();
            _videoPipe = null;
            _audioPipe = null;
            _audioConnection = null;
            _ffmpegTaskController = null;
            _ffmpegTask = null;
        }
    }
}
