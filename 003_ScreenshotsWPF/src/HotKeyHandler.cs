/*
 * Registers system-wide hotkeys on a window's handle and dispatches them. Each registration gets a
 * fresh id and is stored with its handle and callback. The window's message hook looks up that
 * handle and id pair when WM_HOTKEY arrives. The single Instance holds every registration, so ids
 * are unique across windows, and UnRegistAll releases a window's hotkeys both with Windows and
 * from the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Screenshots.WPF
{
    /// <summary>
    /// 全局快捷键：RegisterHotKey 注册到窗口句柄，WM_HOTKEY 到达时调用对应的回调。
    /// </summary>
    public class HotKeyHandler
    {
        private const int WM_HOTKEY = 0x0312;

        public static HotKeyHandler Instance { get; } = new HotKeyHandler();

        private readonly List<(IntPtr Handle, int Id, Action Callback)> _hotKeys = new List<(IntPtr Handle, int Id, Action Callback)>();
        /// <summary>
        /// Ids start at 1 and only grow; a refused registration still uses up its id.
        /// </summary>
        private int _lastId;

        /// <summary>
        /// 返回 Windows 是否接受了该快捷键（已被其他程序占用时为 false）
        /// </summary>
        public bool Regist(Window owner, int modifiers, Keys vk, Action callback)
        {
            // EnsureHandle creates the handle if the window has none yet, so registration can
            // happen before the window is shown.
            var handle = new WindowInteropHelper(owner).EnsureHandle();
            var id = ++_lastId;
            if (!RegisterHotKey(handle, id, modifiers, (int)vk)) return false;
            _hotKeys.Add((handle, id, callback));
            var source = HwndSource.FromHwnd(handle);
            // Removing first keeps one hook per window however many hotkeys it registers, so a
            // message is not dispatched twice.
            source.RemoveHook(WndProc);
            source.AddHook(WndProc);
            return true;
        }

        public void UnRegistAll(Window owner)
        {
            var handle = new WindowInteropHelper(owner).Handle;
            // FindAll returns a new list, so removing from _hotKeys inside the loop does not
            // disturb the iteration.
            foreach (var hotKey in _hotKeys.FindAll(v => v.Handle == handle))
            {
                UnregisterHotKey(handle, hotKey.Id);
                _hotKeys.Remove(hotKey);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY)
            {
                // Find returns a default tuple when nothing matches; its null Callback leaves the
                // message unhandled.
                var hotKey = _hotKeys.Find(v => v.Handle == hwnd && v.Id == wParam.ToInt32());
                if (hotKey.Callback != null)
                {
                    handled = true;
                    hotKey.Callback();
                }
            }
            return IntPtr.Zero;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
