/*
 * Records one or more WASAPI endpoints at once, capturing microphones directly and speakers
 * through loopback, and mixes them into one PCM stream in WaveFormat. The constructor only stores
 * the devices; Start builds the whole chain, so volumes set after construction still apply. Each
 * device feeds its own buffer, which is resampled to the target format when needed and wrapped in
 * a volume stage when needed. The buffers are then summed together with a silence source. Read
 * pulls from the mixer built by Start, and Stop always tears the chain down so Start can rebuild
 * it.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using ScreenRecorder.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScreenRecorder.Audio
{
    public class MixingAudioCapture : IAudioCapture
    {
        private readonly AudioDeviceItem[] r_audioDevices;
        private IWaveProvider _mixingWaveProvider;

        /// <summary>
        /// Each capture object maps to its sample chain: the keys are started and stopped, and the
        /// values are mixed.
        /// </summary>
        private readonly Dictionary<IWaveIn, ISampleProvider> r_audios = new Dictionary<IWaveIn, ISampleProvider>();

        /// <summary>
        /// The open MMDevices are kept for peak metering in GetPeakVolume and disposed in
        /// UnintAudioDevices.
        /// </summary>
        private readonly List<MMDevice> r_captureDevices = new List<MMDevice>();
        private readonly List<MMDevice> r_renderDevices = new List<MMDevice>();

        /// <summary>
        /// Fixed target format of 48000 Hz, 16-bit, stereo. Any input that differs in rate, bit
        /// depth or channel count is resampled to it.
        /// </summary>
        public WaveFormat WaveFormat { get; } = new WaveFormat(48000, 16, 2);

        /// <summary>
        /// 扬声器音量，范围为0-1
        /// </summary>
        public float SpeakerVolume { get; set; } = 1;
        /// <summary>
        /// 麦克风音量，范围为0-1
        /// </summary>
        public float MicrophoneVolume { get; set; } = 1;

        /// <summary>
        /// Null entries are dropped, and ArgumentException is thrown when none remain, so
        /// InitAudioDevices always has at least one device to build from.
        /// </summary>
        public MixingAudioCapture(params AudioDeviceItem[] audioDevices)
        {
            var validAudioDevices = audioDevices.Where(p => p != null).ToArray();
            if (validAudioDevices.Length == 0)
            {
                throw new ArgumentException("No valid audio device found.");
            }

            r_audioDevices = validAudioDevices;
        }

        private void InitAudioDevices()
        {
            foreach (var audioDevice in r_audioDevices)
            {
                MMDevice mmDevice;
                // The enumerator is disposed right after the lookup, while the returned MMDevice
                // stays in use until teardown.
                using (var enumerator = new MMDeviceEnumerator()) mmDevice = enumerator.GetDevice(audioDevice.ID);
                if (mmDevice == null)
                {
                    throw new AudioDeviceNotFoundException();
                }

                IWaveIn audio;
                // Capture endpoints are recorded directly. Every other type is treated as a render
                // endpoint and captured by loopback.
                if (audioDevice.AudioDeviceType == AudioDeviceType.Capture)
                {
                    audio = new WasapiCapture(mmDevice);
                    r_captureDevices.Add(mmDevice);
                }
                else
                {
                    audio = new WasapiLoopbackCapture(mmDevice);
                    r_renderDevices.Add(mmDevice);
                }

                // The buffer holds 60 seconds of input. For example, a 48000 Hz, 32-bit, 2-channel
                // format gives 384000 bytes per second, so 23,040,000 bytes. When the buffer is
                // full, new samples are dropped instead of throwing. ReadFully is false, so a read
                // returns only what is buffered.
                var bufferedProvider = new BufferedWaveProvider(audio.WaveFormat)
                {
                    DiscardOnBufferOverflow = true,
                    ReadFully = false,
                    BufferLength = audio.WaveFormat.AverageBytesPerSecond * 60 // 一分钟的缓冲区
                };

                audio.DataAvailable += (s, e) =>
                {
                    bufferedProvider.AddSamples(e.Buffer, 0, e.BytesRecorded);
                };

                ISampleProvider sampleProvider = null;
                // Only rate, bit depth and channel count are compared. A source that matches on
                // all three skips the resampler.
                if (bufferedProvider.WaveFormat.Channels != this.WaveFormat.Channels ||
                    bufferedProvider.WaveFormat.SampleRate != this.WaveFormat.SampleRate ||
                    bufferedProvider.WaveFormat.BitsPerSample != this.WaveFormat.BitsPerSample) // 格式不一致时，需要进行转换
                {
                    sampleProvider = new MediaFoundationResampler(bufferedProvider,
                        new NAudio.Wave.WaveFormat(this.WaveFormat.SampleRate, this.WaveFormat.BitsPerSample,
                        this.WaveFormat.Channels)).ToSampleProvider();
                }
                else
                {
                    sampleProvider = bufferedProvider.ToSampleProvider();
                }

                // The volume stage is added only when the level differs from 1. The value is read
                // here, once per Start, so changing the property during recording has no effect.
                if (audioDevice.AudioDeviceType == AudioDeviceType.Capture && MicrophoneVolume != 1)
                {
                    sampleProvider = new VolumeSampleProvider(sampleProvider) { Volume = MicrophoneVolume };
                }
                else if (audioDevice.AudioDeviceType == AudioDeviceType.Render && SpeakerVolume != 1)
                {
                    sampleProvider = new VolumeSampleProvider(sampleProvider) { Volume = SpeakerVolume };
                }

                r_audios[audio] = sampleProvider;
            }

            // The silence input always supplies the full requested amount, so a mix read is not
            // cut short while the device buffers are empty. It takes its format from the first
            // chain because all inputs to the mixer must share one format.
            var silenceProvider = new SilenceProvider(r_audios.Values.First().WaveFormat);
            var sampleProviders = r_audios.Values.Select(p => p.ToWaveProvider()).ToList();
            sampleProviders.Add(silenceProvider);

            // The mixer sums the 32-bit float inputs. The result is converted to 16-bit PCM when
            // the target is 16 bits.
            var mixingSampleProvider = new MixingWaveProvider32(sampleProviders).ToSampleProvider();
            if (this.WaveFormat.BitsPerSample == 16)
            {
                _mixingWaveProvider = mixingSampleProvider.ToWaveProvider16();
            }
            else
            {
                _mixingWaveProvider = mixingSampleProvider.ToWaveProvider();
            }
        }

        /// <summary>
        /// Releases the captures, the sample chains, the MMDevices and the mixer, and clears the
        /// collections so a later Start builds everything fresh.
        /// </summary>
        private void UnintAudioDevices()
        {
            foreach (var pair in r_audios)
            {
                pair.Key.Dispose();
                pair.Value.TryDispose();
            }

            foreach (var captureDevice in r_captureDevices)
            {
                captureDevice.Dispose();
            }
            foreach (var renderDevice in r_renderDevices)
            {
                renderDevice.Dispose();
            }
            r_audios.Clear();
            r_captureDevices.Clear();
            r_renderDevices.Clear();

            _mixingWaveProvider?.TryDispose();
        }

        /// <summary>
        /// Returns the highest MasterPeakValue among the open devices of the requested type. It
        /// returns 0 when there are none, when the meter throws, or for any other type value.
        /// </summary>
        public float GetPeakVolume(AudioDeviceType deviceType)
        {
            // 通过 MMDevice.AudioMeterInformation.MasterPeakValue 可获取峰值音量
            switch (deviceType)
            {
                case AudioDeviceType.Capture:
                    if (r_captureDevices.Count == 0)
                    {
                        return 0;
                    }
                    return UIHelper.Invoke(() =>
                    {
                        try
                        {
                            var peak = r_captureDevices.Max(p => p.AudioMeterInformation.MasterPeakValue);
                            // The result is clamped to 0–1; for example, 1.2 becomes 1 and -0.1
                            // becomes 0.
                            peak = Math.Max(0, Math.Min(1, peak));
                            return peak;
                        }
                        catch
                        {
                            return 0;
                        }
                    });
                case AudioDeviceType.Render:
                    if (r_renderDevices.Count == 0)
                    {
                        return 0;
                    }
                    return UIHelper.Invoke(() =>
                    {
                        try
                        {
                            var peak = r_renderDevices.Max(p => p.AudioMeterInformation.MasterPeakValue);
                            peak = Math.Max(0, Math.Min(1, peak));
                            return peak;
                        }
                        catch
                        {
                            return 0;
                        }
                    });
            }
            return 0f;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return _mixingWaveProvider.Read(buffer, offset, count);
        }

        /// <summary>
        /// The chain is built before any device starts recording, so DataAvailable handlers always
        /// have a buffer to write into.
        /// </summary>
        public void Start()
        {
            InitAudioDevices();
            foreach (var audio in r_audios.Keys)
            {
                audio.StartRecording();
            }
        }

        /// <summary>
        /// The finally block runs teardown even if StopRecording throws for one device.
        /// </summary>
        public void Stop()
        {
            try
            {
                foreach (var audio in r_audios.Keys)
                {
                    audio.StopRecording();
                }
            }
            finally
            {
                UnintAudioDevices();
            }
        }
    }
}
