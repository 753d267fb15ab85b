/*
 * Main window of the screenshot tool. Once its handle exists it registers the saved screenshot
 * hotkey, records whether Windows accepted it and shows the key as text. Screenshot, run by that
 * hotkey, lets the user pick a region and captures it through GDI. It copies the pixels into a
 * 32-bit ARGB bitmap, saves it as a timestamped PNG in the Pictures folder and shows a balloon
 * with the path. Instance exposes the most recently constructed window to other code.
 */
using Screenshots.WPF.Conterters;
using Screenshots.WPF.View;
using ScreenRecorder;
using ScreenRecorder.Common;
using ScreenRecorder.Sys;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;

namespace Screenshots.WPF
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow Instance { get; private set; }

        /// <summary>
        /// 启动时保存的快捷键是否注册成功
        /// </summary>
        public bool HotKeyRegistSucc { get; private set; }

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
        }

        /// <summary>
        /// 窗口句柄创建后注册保存的快捷键（没有保存时用默认快捷键）
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var keys = Properties.Settings.Default.ScreenshotsHotkey;
            var hotKeyParameter = string.IsNullOrWhiteSpace(keys) ? new HotKeyParameter() : HotKeyParameter.ToObject(keys);
            // Registration needs the window handle, so it runs here rather than in the
            // constructor; a hotkey already taken elsewhere leaves HotKeyRegistSucc false, and the
            // label still shows the key.
            HotKeyRegistSucc = HotKeyHandler.Instance.Regist(this, hotKeyParameter.Control, hotKeyParameter.Vk, Screenshot);
            ShortcutKey.Text = (string)new HotkeyParameterConverter().Convert(hotKeyParameter.ToString(), typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            new SettingWindow().ShowDialog();
        }

        /// <summary>
        /// 选择区域截图，保存为 PNG 到“图片”文件夹
        /// </summary>
        public void Screenshot()
        {
            var regionSelector = new RegionSelector();
            // A cancelled selection returns before anything is captured, so there is nothing to
            // dispose.
            if (!regionSelector.Open()) return;
            var imageCapture = ProviderFactory.CreateGdiImageCaptureProvider(regionSelector.RegionProvider, false).GetImageCapture();
            var image = imageCapture.Capture();
            try
            {
                using (var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
                {
                    // LockBits exposes the bitmap's pixel buffer so the capture can be copied
                    // straight in; UnlockBits must follow before Save.
                    var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                    image.CopyTo(data.Scan0);
                    bitmap.UnlockBits(data);
                    // The file name carries local time down to the second.
                    var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), $"Screenshot_{DateTime.Now:yyyyMMdd_HHmmss}.png");
                    bitmap.Save(path, ImageFormat.Png);
                    // The message text comes from the merged language dictionary, with the saved
                    // path as its first format argument.
                    MessageHelpers.ShowBalloonTip(string.Format((string)FindResource("Balloon_ScreenshotSaved"), path));
                }
            }
            finally
            {
                // Disposal runs even when creating or saving the bitmap throws.
                image.TryDispose();
                imageCapture.TryDispose();
            }
        }
    }
}
