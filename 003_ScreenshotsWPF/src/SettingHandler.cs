/*
 * Setting Language does not store anything; it only raises LanguageChangedHandler, and the getter
 * keeps returning the saved setting until a listener saves the new one.
 */
using System;

namespace Screenshots.WPF
{
    /// <summary>
    /// 设置窗口的语言选择：选中一种语言时发出 LanguageChangedHandler，由 SettingWindow 保存并切换语言文件。
    /// </summary>
    public class SettingHandler
    {
        public event Action<string> LanguageChangedHandler;

        public string Language
        {
            get { return Properties.Settings.Default.Language; }
            set { LanguageChangedHandler?.Invoke(value); }
        }
    }
}
