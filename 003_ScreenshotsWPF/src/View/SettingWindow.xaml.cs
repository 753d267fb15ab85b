/*
 * A settings window that shows and changes the global screenshot hotkey and switches the UI
 * language. When the window loads, it reads the saved hotkey string, or a default one, and
 * registers that hotkey through HotKeyHandler unless MainWindow already reports a successful
 * registration. Clicking the hotkey border starts capture mode (IsHotKeyChanged true). The next
 * accepted key press then replaces every hotkey registered on MainWindow, saves the new one only
 * if registration succeeds, and updates and reports the main window's shortcut text. A language
 * change rewrites the Source of matching merged resource dictionaries. The window is its own
 * DataContext, so XAML binds to these properties directly.
 */
using Screenshots.WPF.Conterters;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Screenshots.WPF.View
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// IsHotKeyChanged is nullable, and the capture check treats only true as capture mode, so
        /// null and false behave alike.
        /// </summary>
        public static readonly DependencyProperty HotkeyRegistResultProperty = DependencyProperty.Register("HotkeyRegistResult", typeof(bool), typeof(SettingWindow));
        public static readonly DependencyProperty IsHotKeyChangedProperty = DependencyProperty.Register("IsHotKeyChanged", typeof(bool?), typeof(SettingWindow));
        public static readonly DependencyProperty HotKeyStringProperty = DependencyProperty.Register("HotkeyString", typeof(string), typeof(SettingWindow));

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exposed as object although registered as bool, so callers get the boxed value, false
        /// until a registration attempt sets it.
        /// </summary>
        public object HotkeyRegistResult
        {
            get { return GetValue(HotkeyRegistResultProperty); }
            // SetCurrentValue changes the effective value without replacing its value source, so
            // any binding set on the property stays in place.
            set { SetCurrentValue(HotkeyRegistResultProperty, value); }
        }

        public object IsHotKeyChanged
        {
            get { return GetValue(IsHotKeyChangedProperty); }
            set { SetCurrentValue(IsHotKeyChangedProperty, value); }
        }

        public string HotkeyString
        {
            get { return (string)GetValue(HotKeyStringProperty); }
            set { SetCurrentValue(HotKeyStringProperty, value); }
        }

        public SettingWindow()
        {
            InitializeComponent();
            DataContext = this;
            // Application.Current.MainWindow must already exist; it becomes the Owner that
            // CenterOwner on the next line positions against.
            Owner = System.Windows.Application.Current.MainWindow;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            ViewModelLocator.SettingHandler.LanguageChangedHandler += SettingHandler_LanguageChangedHandler;
            Loaded += SettingWindow_Loaded;
        }

        private void SettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            HotkeyRegist();
        }

        /// <summary>
        /// 注册快捷键
        /// </summary>
        private void HotkeyRegist()
        {
            var keys = Properties.Settings.Default.ScreenshotsHotkey;
            // A blank or whitespace setting falls back to the string form of a default
            // HotKeyParameter, so HotkeyString is never set to a blank value here.
            if (string.IsNullOrWhiteSpace(keys))
            {
                HotkeyString = new HotKeyParameter().ToString();
            }
            else
            {
                HotkeyString = keys;
            }
            // The parsed parameter is used only when registration has to happen here.
            var hotkeyParameter = HotKeyParameter.ToObject(HotkeyString);
            //检查是否直接注册了快捷键
            if (MainWindow.Instance.HotKeyRegistSucc)
            {
                HotkeyRegistResult = true;
            }
            else
            {
                // Registers against the main window with the parsed modifiers and key, and uses
                // MainWindow.Instance.Screenshot as the callback; the returned bool is what the
                // window shows.
                HotkeyRegistResult = HotKeyHandler.Instance.Regist(System.Windows.Application.Current.MainWindow, hotkeyParameter.Control, hotkeyParameter.Vk, MainWindow.Instance.Screenshot);
            }
        }

        private void HotkeyInformationUpdate()
        {
            // Called at the end of every RegistHotKey, whether or not a new key was registered.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HotkeyRegistResult"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HotkeyString"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsHotKeyChanged"));
        }

        private void HotKeyBorder_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            //点击快捷键显示
            IsHotKeyChanged = true;
        }

        #region 快捷键注册
        private void GeneralPage_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Traces modifiers, SystemKey, Key and Handled to debug output for each key press.
            Debug.Write(e.KeyboardDevice.Modifiers.ToString()+"\t");
            Debug.Write(e.SystemKey.ToString()+"\t");
            Debug.Write(e.Key.ToString() + "\t");
            Debug.WriteLine(e.Handled);
            // A bare Ctrl or Shift press returns before anything is marked handled, so the user
            // can hold modifiers while capture waits for the main key.
            if (e.Key == System.Windows.Input.Key.LeftCtrl 
                || e.Key == System.Windows.Input.Key.RightCtrl 
                || e.Key == System.Windows.Input.Key.LeftShift 
                || e.Key == System.Windows.Input.Key.RightShift) return;
            // Keys are captured only after the hotkey border is clicked; otherwise they go to
            // normal handling.
            if ((IsHotKeyChanged as bool?) == true)
            {
                // Escape leaves capture mode and keeps the current hotkey.
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    IsHotKeyChanged = false;
                }
                else
                {
                    // While Alt is held, WPF reports Key.System and puts the real key in
                    // SystemKey; modifier-only presses, Return and Delete return here without
                    // being marked handled.
                    if (e.SystemKey == System.Windows.Input.Key.Return
                        || e.SystemKey == System.Windows.Input.Key.Delete
                        || e.SystemKey == System.Windows.Input.Key.LeftCtrl
                        || e.SystemKey == System.Windows.Input.Key.RightCtrl
                        || e.SystemKey == System.Windows.Input.Key.LeftAlt
                        || e.SystemKey == System.Windows.Input.Key.RightAlt
                        || e.SystemKey == System.Windows.Input.Key.LeftShift
                        || e.SystemKey == System.Windows.Input.Key.RightShift
                        || e.SystemKey == System.Windows.Input.Key.LWin
                        || e.SystemKey == System.Windows.Input.Key.RWin
                        ) return;
                    // Only a letter key A–Z or a function key F1–F24 passes; with Alt held the key
                    // comes from SystemKey.
                    if (System.Text.RegularExpressions.Regex.IsMatch((e.Key == System.Windows.Input.Key.System ? e.SystemKey : e.Key).ToString(), "^([A-Z]|F[0-9]{1,2})$"))
                    {
                        // Accepted examples: A, F5, F12. Rejected examples: D1 (digit 1) and
                        // Space, which stay in capture mode.
                        RegistHotKey(e);
                        IsHotKeyChanged = false;
                    }
                }
                // In capture mode, every key that reaches this point is consumed, including
                // rejected ones.
                e.Handled = true;
            }
           
            base.OnPreviewKeyDown(e);
        }

        public void RegistHotKey(System.Windows.Input.KeyEventArgs e)
        {
            // All existing hotkeys on MainWindow are unregistered before the new combination is
            // registered.
            HotKeyHandler.Instance.UnRegistAll(MainWindow.Instance);
            var hotkeyParameter = HotKeyParameter.ToObject(HotkeyString);
            hotkeyParameter.Control = (int)e.KeyboardDevice.Modifiers;
            // Without Alt, SystemKey is Key.None, which maps to virtual key 0 (Keys.None), so the
            // fallback below reads e.Key.
            hotkeyParameter.Vk = (Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.SystemKey); //获取按键的虚拟键值
            if (hotkeyParameter.Vk == Keys.None)
            {
                //五是虚拟键，无法获取，需要重新获取
                hotkeyParameter.Vk = (Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key);
            }
            //确保不是无效键盘输入，组合键的时候会遇到这个问题
            if (hotkeyParameter.Vk != Keys.None)
            {
                // HotkeyString is only updated when a real virtual key was found; otherwise it
                // keeps the previous combination.
                HotkeyString = hotkeyParameter.ToString();
                // Modifiers are read again from the keyboard device, the same value just stored in
                // Control.
                var result = HotKeyHandler.Instance.Regist(MainWindow.Instance, (int)e.KeyboardDevice.Modifiers, hotkeyParameter.Vk, MainWindow.Instance.Screenshot);
                HotkeyRegistResult = result;
                if (result)
                {
                    // Only a successful registration is persisted; after a failure, the saved
                    // setting keeps its earlier value while HotkeyString shows the new
                    // combination.
                    Properties.Settings.Default.ScreenshotsHotkey = HotkeyString;
                    Properties.Settings.Default.Save();
                }
            }
            HotkeyInformationUpdate();
            // The converter turns the stored string into display text for the main window, and
            // that same text is then reported.
            MainWindow.Instance.ShortcutKey.Text = (string)new HotkeyParameterConverter().Convert(HotkeyString, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            NetPower.AnalysisReport.AnalysisReportHelper.Report_ChangeHotkeyString(MainWindow.Instance.ShortcutKey.Text);
        }

        #endregion

        private void SettingHandler_LanguageChangedHandler(string region)
        {
            Properties.Settings.Default.Language = region;
            Properties.Settings.Default.Save();
            //修改语言文件
            var items = System.Windows.Application.Current.Resources.MergedDictionaries;
            foreach (var item in items)
            {
                var match = new Regex("(?<namespace>[Pp]ack:\\/\\/[Aa]pplication:,,,\\/.+;[Cc]omponent\\/(.*\\/)?Languages\\/Language\\.)(?<regioncode>\\S*-?\\S+)\\.xaml").Match(item.Source?.OriginalString ?? "");
                // Dictionaries already on the requested region are left untouched.
                if (match.Groups["regioncode"].Success && !match.Groups["regioncode"].Value.Equals(region))
                {
                    item.Source = new Uri($"{match.Groups["namespace"]}{region}.xaml");
                }
            }
        }

    }
}
