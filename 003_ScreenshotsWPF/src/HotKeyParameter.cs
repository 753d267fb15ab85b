using System.Windows.Forms;
using System.Windows.Input;

namespace Screenshots.WPF
{
    /// <summary>
    /// 快捷键参数：修饰键（ModifierKeys 的值，与 RegisterHotKey 的 MOD_* 相同）和虚拟键。
    /// 文本形式为 "修饰键+虚拟键"，例如 Ctrl + Alt + A 为 "3+65"。
    /// </summary>
    public class HotKeyParameter
    {
        /// <summary>
        /// 默认截图快捷键 Ctrl + Alt + A
        /// </summary>
        public int Control { get; set; } = (int)(ModifierKeys.Control | ModifierKeys.Alt);

        public Keys Vk { get; set; } = Keys.A;

        public override string ToString()
        {
            return $"{Control}+{(int)Vk}";
        }

        public static HotKeyParameter ToObject(string text)
        {
            var parts = text.Split('+');
            return new HotKeyParameter { Control = int.Parse(parts[0]), Vk = (Keys)int.Parse(parts[1]) };
        }
    }
}
