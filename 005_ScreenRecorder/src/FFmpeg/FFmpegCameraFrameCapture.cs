/*
 * Captures camera frames by running FFmpeg on a DirectShow device and having it write raw rgb32
 * video into a named pipe that this class serves. Start builds the arguments, creates the pipe
 * server, starts the read loop and then starts FFmpeg. The loop waits until the controller has
 * parsed a frame size from FFmpeg's output, fills a buffer of one frame's length across as many
 * reads as it takes, and publishes each full frame as the current image. Stop cancels the loop,
 * closes the pipe, drops the buffer, stops FFmpeg and clears the frame; the loop calls Stop itself
 * when FFmpeg leaves the Preparing and Running states. All access to the current frame goes
 * through one lock.
 */
using ScreenRecorder.Common;
using ScreenRecorder.Imaging;
using ScreenRecorder.Video;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace ScreenRecorder.FFmpeg {

	public class FFmpegCameraFrameCapture : DisposableBase, IVideoFrameCapture {

		private readonly string r_cameraName;
		private string _ffmpegArgs;

		private FFmpegCameraPipeTaskController _ffmpegTaskController;
		private Task _ffmpegTask;
		private readonly object r_bitmap_lock = new object();
		private readonly IImageFormat r_imageFormat = new Rgb32ImageFormat();

		private Task _videoFrameReadTask;
		private NamedPipeServerStream _videoPipeStream;
		private CancellationTokenSource _cts;

		/// <summary>
		/// Holds exactly one frame; _frameBufferReadPos counts the bytes of that frame received so
		/// far, and the frame is complete when it equals the buffer length.
		/// </summary>
		private byte[] _frameBuffer;
		private int _frameBufferReadPos;

		private IImage _bitmap;
		public IImage CurrentFrame {
			get => _bitmap;
		}
		public IImageFormat Format {
			get => r_imageFormat;
		}

		public FFmpegCameraFrameCapture(string cameraName) {
			if (string.IsNullOrWhiteSpace(cameraName)) {
				throw new ArgumentException(nameof(cameraName));
			}

			r_cameraName = cameraName;
		}

		public Rectangle Bounds => _ffmpegTaskController == null ? Rectangle.Empty : new Rectangle(Point.Empty, _ffmpegTaskController.Size);
		public Size Size => _ffmpegTaskController == null ? Size.Empty : _ffmpegTaskController.Size;
		/// <summary>
		/// Fixed to 1920x1080 whatever the camera reports; Start uses it only as the pipe's input
		/// buffer size.
		/// </summary>
		public int VideoFrameBytes {
			get => r_imageFormat.GetLength(1920, 1080);
		}

		/// <summary>
		/// The old image is disposed and replaced under the same lock CopyCurrentFrameTo takes, so
		/// a copy never reads an image being disposed; passing null clears the frame.
		/// </summary>
		protected void UpdateCurrentFrame(IImage bitmap) {
			lock (r_bitmap_lock) {
				_bitmap?.TryDispose();
				_bitmap = bitmap;
			}
		}
		public void CopyCurrentFrameTo(byte[] buffer) {
			lock (r_bitmap_lock) {
				// Before the first full frame, or after Stop, nothing is copied and the buffer is
				// left as it was.
				if (_bitmap == null) {
					return;
				}

				_bitmap.CopyTo(buffer);
			}
		}
		/// <summary>
		/// At 32 bits per pixel the stride is width times 4, so the bytes are copied to Scan0 as
		/// one block, row after row; the array must hold no more than width*height*4 bytes.
		/// </summary>
		private static Bitmap CreateBitmapFromRgb32Bytes(byte[] rgb32Bytes, int width, int height) {
			var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			var bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
			Marshal.Copy(rgb32Bytes, 0, bitmapData.Scan0, rgb32Bytes.Length);
			bitmap.UnlockBits(bitmapData);
			return bitmap;
		}

		public void Start() {
			// _cts is set only between Start and Stop, so a second Start without a Stop throws,
			// and a Start after a Stop runs again.
			if (_cts != null) {
				throw new InvalidOperationException();
			}

			// A new GUID per run gives each run its own pipe name.
			var videoPipeName = $@"video-{Guid.NewGuid()}";
			var ffmpegArgsBuilder = new FFmpegArgsBuilder();
			ffmpegArgsBuilder.AddInputFile($@"video={r_cameraName}").SetFormat("dshow").AddArg("rtbufsize", "1024M");
			ffmpegArgsBuilder.AddOutputPipe(videoPipeName).AddArg("pix_fmt", "rgb32").AddArg("f", "rawvideo").Overwrite();

			// The pipe server is created before FFmpeg starts, so the name exists when FFmpeg
			// opens it as its output.
			_videoPipeStream = new NamedPipeServerStream(videoPipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, VideoFrameBytes, 0);
			var cts = _cts = new CancellationTokenSource();

			_ffmpegArgs = ffmpegArgsBuilder.GetArgs();
			_ffmpegTaskController = FFmpegService.CreateFFmpegCameraPipeTask() as FFmpegCameraPipeTaskController;
			_ffmpegTaskController.EnabledOutputLogging = true;
			_videoFrameReadTask = Task.Factory.StartNew(async () => await FrameCaptureLoop(cts), TaskCreationOptions.LongRunning);

			_ffmpegTask = _ffmpegTaskController.StartAsync(_ffmpegArgs);

		}

		private async Task FrameCaptureLoop(CancellationTokenSource cts) {
			try {
				// A cancel or error while waiting for FFmpeg to connect ends the loop without
				// calling Stop.
				await _videoPipeStream.WaitForConnectionAsync(cts.Token);
			} catch {
				return;
			}

			while (!cts.IsCancellationRequested) {
				try {
					// FFmpeg can connect before its first output line has moved Preparing to Running.
					if (_ffmpegTaskController == null || (_ffmpegTaskController.Status != FFmpegTaskStatus.Running && _ffmpegTaskController.Status != FFmpegTaskStatus.Preparing)) {
						break;
					}

					// The size comes from the controller parsing FFmpeg's stream line, so until
					// then the loop polls every 33 ms.
					if (_frameBuffer == null) {
						var s = Size;
						if (s == Size.Empty) {
							Thread.Sleep(33);
							continue;
						}

						_frameBuffer = new byte[r_imageFormat.GetLength(s.Width, s.Height)];
						// A new buffer is filled from its start, whatever a stopped run had read.
						_frameBufferReadPos = 0;
					}

					if (_frameBuffer != null) {
						// A read can return fewer bytes than asked, so the position accumulates
						// until the buffer is full.
						var readCount = await _videoPipeStream.ReadAsync(_frameBuffer, _frameBufferReadPos, _frameBuffer.Length - _frameBufferReadPos);
						_frameBufferReadPos += readCount;
						// Stop can set the buffer to null from another thread; the
						// null-conditional then makes the comparison false instead of throwing.
						if (_frameBufferReadPos == _frameBuffer?.Length) {
							_frameBufferReadPos = 0;

							var s = Size;
							var bitmap = CreateBitmapFromRgb32Bytes(_frameBuffer, s.Width, s.Height);
							UpdateCurrentFrame(new Rgb32Image(bitmap));
						}
					}
				} catch {
					// Errors, such as a read on a pipe that Stop has closed, are swallowed; the
					// loop retries after 10 ms until a cancel or the status check ends it.
					Thread.Sleep(10);
				}
			}

			try {
				// Leaving the loop because FFmpeg stopped also tears down the pipe and clears the
				// frame. After a Stop it is left out, since that Stop did it and a later Start's
				// run must stay.
				if (!cts.IsCancellationRequested) {
					Stop();
				}
			} catch {
			}

		}

		public void Stop() {
			try {
				if (_cts != null) {
					_cts.Cancel();
					_cts.Dispose();
					_cts = null;
				}

				_videoPipeStream?.Close();
				_videoPipeStream?.Dispose();
				_frameBuffer = null;
				_ffmpegTaskController?.Stop();
			} catch {

			}

			// Outside the try, so the frame is cleared even if a step above throws.
			UpdateCurrentFrame(null);
		}

		protected override void Dispose(bool disposing) {
			Stop();
		}

	}

}
