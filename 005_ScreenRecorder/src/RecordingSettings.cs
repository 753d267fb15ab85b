/*
 * Holds the recording options and keeps them consistent with what the machine supports. Scalar
 * options read through the base store's Get, with a default passed in, and write through Set.
 * Codec, image API and audio device choices are items in observable collections, flagged as
 * enabled or selected. UpdateAsync refreshes audio devices first, then image API availability,
 * then probes each video codec. Selection setters refuse items that are not enabled, and getters
 * replace them. Reading a codec selection copies the matching quality option into that codec's
 * settings, so quality reaches the codec through the getter.
 */
using ScreenRecorder.Audio;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.IO;
using ScreenRecorder.Video;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using ScreenRecorder.Common;

namespace ScreenRecorder
{
    public class RecordingSettings : PropertyStore
    {
        public RecordingSettings()
        {
        }

        public ObservableCollection<EnabledSettingsEnumItem<ImageApiType>> ImageApiTypeCollection { get; } = new()
        {
            new EnabledSettingsEnumItem<ImageApiType>(ImageApiType.GDI, "GDI") {IsEnabled = true},
            new EnabledSettingsEnumItem<ImageApiType>(ImageApiType.DXGI, "DXGI") {IsEnabled = true},
        };

        /// <summary>
        /// The second argument is the pick order, and higher wins. Once all four are enabled,
        /// descending order gives NVENC (99), AMF (98), plain H264 (97), then QSV (0). Only plain
        /// H264 starts enabled, before any probing.
        /// </summary>
        public ObservableCollection<EnabledSettingsItem<IVideoCodec>> VideoCodecCollection { get; } = new()
        {
            new EnabledSettingsItem<IVideoCodec>(new H264VideoCodec(), 97) {IsEnabled = true},
            new EnabledSettingsItem<IVideoCodec>(new H264NvencVideoCodec(), 99),
            new EnabledSettingsItem<IVideoCodec>(new H264QsvVideoCodec(), 0),
            new EnabledSettingsItem<IVideoCodec>(new H264AmfVideoCodec(), 98),
        };

        public ObservableCollection<EnabledSettingsItem<IAudioCodec>> AudioCodecCollection { get; } = new()
        {
            new EnabledSettingsItem<IAudioCodec>(new AacAudioCodec()) {IsEnabled = true},
        };

        public ObservableCollection<SelectedSettingsItem<AudioDeviceItem>> AudioDevices { get; } = new();

        /// <summary>
        /// The work runs on a thread-pool task. The order matters: device and image API refresh
        /// finish before the codec probe starts.
        /// </summary>
        public Task UpdateAsync()
        {
            return Task.Run(async () =>
            {
                UpdateAudioDevices();
                UpdateImageApiTypes();
                await UpdateHardwareAccelerationInfoAsync();
            });
        }

        /// <summary>
        /// Each codec's enabled flag is replaced by the probe result. A selection that is still
        /// enabled is kept, and otherwise the enabled codec with the highest pick order is chosen.
        /// Probe failures are swallowed, leaving whatever flags were already set.
        /// </summary>
        public async Task UpdateHardwareAccelerationInfoAsync()
        {
            try
            {
                foreach (var codecItem in VideoCodecCollection)
                {
                    codecItem.IsEnabled = await ScreenRecord.VideoEncodecSupported(codecItem.Data);
                }

                if (SelectedVideoCodecItem == null || !SelectedVideoCodecItem.IsEnabled)
                {
                    SelectedVideoCodecItem = VideoCodecCollection
                        .OrderByDescending(p => p.DefaultSelectSortNo)
                        .FirstOrDefault(p => p.IsEnabled);
                }
            }
            catch
            {
                
            }

            // 此处为防止统计硬件加速初始化失败问题
            try
            {
                // Runs even when the first block threw, so a codec named libx264 is forced enabled
                // and selected whenever nothing else could be picked.
                if (SelectedVideoCodecItem == null)
                {
                    var item = VideoCodecCollection.FirstOrDefault(p =>
                        p.Data.Name == "libx264");
                    item.IsEnabled = true;
                    SelectedVideoCodecItem = item;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Unlike UpdateHardwareAccelerationInfoAsync, this always replaces the current selection
        /// with the highest-ranked enabled codec, using the existing flags without probing again.
        /// </summary>
        public void TrySelectHardwareAccelerationVideoCodec()
        {
            try
            {
                SelectedVideoCodecItem = VideoCodecCollection.OrderByDescending(p => p.DefaultSelectSortNo).FirstOrDefault(p => p.IsEnabled);

                // 此处为防止统计硬件加速初始化失败问题
                if (SelectedVideoCodecItem == null)
                {
                    var item = VideoCodecCollection.FirstOrDefault(p => p.Data.Name == "libx264");
                    item.IsEnabled = true;
                    SelectedVideoCodecItem = item;
                }
            }
            catch
            {

            }
        }

        public void UpdateImageApiTypes()
        {
            try
            {
                var imageApi = ImageApiTypeCollection.FirstOrDefault(p => p.Data.Value == ImageApiType.DXGI);
                // GDI stays enabled, so DXGI is chosen when DirectX 11 is reported, else GDI.
                imageApi.IsEnabled = Dx.DxHelper.IsDirectX11Supported();
                SelectedImageApiTypeItem = imageApi.IsEnabled ? imageApi : ImageApiTypeCollection.FirstOrDefault(p => p.IsEnabled);
            }
            catch { }
        }

        /// <summary>
        /// Reruns the DirectX 11 check, so DXGI is picked only when it is reported, and otherwise
        /// GDI.
        /// </summary>
        public void TrySelectDXGIImageApi()
        {
            UpdateImageApiTypes();
        }

        public int FrameRate { get => Get<int>(24); set => Set(value); }

        public int VideoQuality { get => Get<int>(70); set => Set(value); }

        public int? VideoWidth { get => Get<int?>(default); set => Set(value); }

        public int? VideoHeight { get => Get<int?>(default); set => Set(value); }

        /// <summary>
        /// The default folder is ScreenShotRecorder under the user's Videos folder.
        /// </summary>
        public string OutputDir { get => Get<string>(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "ScreenShotRecorder")); set => Set(value); }

        public EnabledSettingsEnumItem<ImageApiType> SelectedImageApiTypeItem
        {
            get
            {
                // A stored item that is missing or disabled is never returned. The first enabled
                // item is returned instead, which is GDI while GDI stays enabled.
                var item = Get<EnabledSettingsEnumItem<ImageApiType>>(ImageApiTypeCollection.FirstOrDefault(p => p.IsEnabled));
                if (item?.IsEnabled != true)
                {
                    return ImageApiTypeCollection.FirstOrDefault(p => p.IsEnabled);
                }
                return item;
            }
            set
            {
                // Disabled items and items outside the collection are silently ignored. Listeners
                // of ImageApiType are also notified, because that property is derived from this
                // one.
                if (value?.IsEnabled == true && ImageApiTypeCollection.Contains(value))
                {
                    Set(value);
                    OnPropertyChanged(nameof(ImageApiType));
                }
            }
        }

        public ImageApiType ImageApiType
        {
            get => SelectedImageApiTypeItem?.Data.Value ?? default;
            // An enum value with no matching item gives null, which the setter above ignores, so
            // the selection is left unchanged.
            set => SelectedImageApiTypeItem = ImageApiTypeCollection.FirstOrDefault(p => p.Data.Value == value);
        }


        public bool DrawMouse { get => Get(true); set => Set(value); }

        public EnabledSettingsItem<IVideoCodec> SelectedVideoCodecItem
        {
            get
            {
                // When nothing is stored, the default is the highest-ranked enabled codec.
                var item = Get<EnabledSettingsItem<IVideoCodec>>(VideoCodecCollection.OrderByDescending(p => p.DefaultSelectSortNo).FirstOrDefault(p => p.IsEnabled));
                if (item?.IsEnabled == false)
                {
                    // A stored codec that is no longer enabled gives the enabled one with the
                    // highest pick order.
                    item = VideoCodecCollection.OrderByDescending(p => p.DefaultSelectSortNo).FirstOrDefault(p => p.IsEnabled);
                }
                if (item != null)
                {
                    // The quality is written on every read, so a change to VideoQuality reaches
                    // the codec the next time the selection is read.
                    item.Data.Settings.Quality = VideoQuality;
                }
                return item;
            }
            set
            {
                // As with the image API, only enabled members of the collection are accepted.
                // VideoCodec listeners are notified because it is derived from this selection.
                if (value?.IsEnabled == true && VideoCodecCollection.Contains(value))
                {
                    Set(value);
                    OnPropertyChanged(nameof(VideoCodec));
                }
            }
        }

        public IVideoCodec VideoCodec => SelectedVideoCodecItem?.Data;

        public float SpeakerVolume { get => Get(1f); set => Set(value); }

        public float MicrophoneVolume { get => Get(1f); set => Set(value); }

        public int AudioQuality { get => Get<int>(70); set => Set(value); }

        public EnabledSettingsItem<IAudioCodec> SelectedAudioCodecItem
        {
            get
            {
                // AudioQuality is copied into the stored item's settings before its enabled state
                // is checked. When that item is disabled, the first enabled audio codec is
                // returned instead.
                var item = Get<EnabledSettingsItem<IAudioCodec>>(AudioCodecCollection.OrderByDescending(p => p.DefaultSelectSortNo).FirstOrDefault(p => p.IsEnabled));
                if (item != null)
                {
                    item.Data.Settings.Quality = AudioQuality;
                    if (!item.IsEnabled)
                    {
                        return AudioCodecCollection.FirstOrDefault(p => p.IsEnabled);
                    }
                }
                return item;
            }
            set
            {
                if (value?.IsEnabled == true && AudioCodecCollection.Contains(value))
                {
                    Set(value);
                    OnPropertyChanged(nameof(AudioCodec));
                }
            }
        }

        public IAudioCodec AudioCodec => SelectedAudioCodecItem?.Data;

        public IEnumerable<AudioDeviceItem> SelectedAudioDevices => AudioDevices.Where(p => p.IsSelected).Select(p => p.Data);

        public void UpdateAudioDevices()
        {
            // The selection is taken before clearing, because SelectedAudioDevices is computed
            // from AudioDevices and would be empty afterwards.
            var previousSelection = SelectedAudioDevices.ToArray();
            AudioDevices.SafeClear();
            try
            {
                // If enumeration throws, the list stays empty or partly filled, and the error is
                // swallowed.
                foreach (var item in ScreenRecord.GetActiveAudioDevices())
                {
                    AudioDevices.SafeAdd(new SelectedSettingsItem<AudioDeviceItem>(item));
                }
            }
            catch { }
           
            // Devices are matched by ID, so a device that reappears keeps its selection. If every
            // previously selected device has gone, nothing is selected.
            if (previousSelection.Length != 0)
            {
                var ids = previousSelection.Select(p => p.ID);
                foreach (var item in AudioDevices.Where(p => ids.Contains(p.Data.ID)))
                {
                    item.IsSelected = true;
                }
            }

            // With no earlier selection, such as on the first call, every Render (output) device
            // is selected by default and capture devices are left unselected.
            if (previousSelection.Length == 0)
            {
                foreach (var item in AudioDevices.Where(p => p.Data.AudioDeviceType == AudioDeviceType.Render))
                {
                    item.IsSelected = true;
                }
            }
            OnPropertyChanged(nameof(SelectedAudioDevices));
        }

        /// <summary>
        /// The default comes from FFmpegService.Settings.FFmpegDirectory. Setting the property also
        /// writes the value back there, so the service follows this option.
        /// </summary>
        public string FFmpegDirectory { get => Get(FFmpeg.FFmpegService.Settings.FFmpegDirectory); set { Set(value); FFmpeg.FFmpegService.Settings.FFmpegDirectory = value; } }
    }

    /// <summary>
    /// 已选择设置项
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SelectedSettingsItem<T> : NotifyPropertyChanged
    {
        private bool _isSelected;

        /// <summary>
        /// Set raises a change notification, which lets bound lists reflect the selection state.
        /// </summary>
        public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }

        public T Data { get; }

        public SelectedSettingsItem(T data)
        {
            Data = data;
        }
    }

    /// <summary>
    /// 可用设置项
    /// </summary>
    public class EnabledSettingsItem<T> : NotifyPropertyChanged
    {
        private bool _isEnabled;

        public bool IsEnabled { get => _isEnabled; set => Set(ref _isEnabled, value); }

        /// <summary>
        /// 默认选择顺序号
        /// </summary>
        public int DefaultSelectSortNo { get; }

        public T Data { get; }

        public EnabledSettingsItem(T data, int defaultSelectSortNo = 0)
        {
            Data = data;
            this.DefaultSelectSortNo = defaultSelectSortNo;
        }
    }

    /// <summary>
    /// Wraps an enum value together with its display name, so enum options can share the
    /// enabled-item handling used for codecs.
    /// </summary>
    public class EnabledSettingsEnumItem<T> : EnabledSettingsItem<EnumItem<T>> where T : Enum
    {
        public EnabledSettingsEnumItem(T value, string friendlyName) : base(new EnumItem<T>(value, friendlyName))
        {
        }
    }

    public class EnumItem<T> where T:Enum
    {
        public T Value { get; }
        public string FriendlyName { get; }

        public EnumItem(T value, string friendlyName)
        {
            this.Value = value;
            this.FriendlyName = friendlyName;
        }
    }
}
