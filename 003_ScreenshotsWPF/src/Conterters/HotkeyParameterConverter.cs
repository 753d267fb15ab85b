/*
 * Turns stored hotkey text into display text for bindings; MainWindow also calls Convert directly
 * to fill its shortcut label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

namespace Screenshots.WPF.Conterters
{
    /// <summary>
    /// 把快捷键的文本形式（HotKeyParameter.ToString()）转成 "Ctrl + Alt + A" 这样的显示文字
    /// </summary>
    public class HotkeyParameterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Empty or missing text shows the default hotkey; e.g. "6+83" gives Control (2) |
            // Shift (4) and Keys.S, displayed as "Ctrl + Shift + S".
            var hotKey = string.IsNullOrWhiteSpace(value as string) ? new HotKeyParameter() : HotKeyParameter.ToObject((string)value);
            var modifiers = (ModifierKeys)hotKey.Control;
            var names = new List<string>();
            // Modifiers always appear in the order Ctrl, Alt, Shift, Win, whatever order the flags
            // were set in.
            if (modifiers.HasFlag(ModifierKeys.Control)) names.Add("Ctrl");
            if (modifiers.HasFlag(ModifierKeys.Alt)) names.Add("Alt");
            if (modifiers.HasFlag(ModifierKeys.Shift)) names.Add("Shift");
            if (modifiers.HasFlag(ModifierKeys.Windows)) names.Add("Win");
            // The key shows its Keys enum name, so digit keys appear as D1, D2 and so on.
            names.Add(hotKey.Vk.ToString());
            return string.Join(" + ", names);
        }

        /// <summary>
        /// 只用于单向显示，不回写
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
