using System;
using System.Drawing;
using System.Windows.Forms;

namespace Screenshots.WPF
{
    class MessageHelpers
    {

        public static void ShowBalloonTip(string message)
        {
            // A new icon is created on every call and disposed once it is hidden.
            NotifyIcon notifyIcon = new NotifyIcon();
            System.Drawing.Icon.ExtractAssociatedIcon(AppDomain.CurrentDomain.BaseDirectory + "Screenshots.WPF.exe")?.Dispose();
            notifyIcon.Icon = SystemIcons.Information;
            notifyIcon.BalloonTipTitle = "截图大师";
            notifyIcon.BalloonTipText = message;
            notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(3000);
            // The icon is hidden and released on the calling (UI) thread 100 ms later.
            System.Threading.Tasks.Task.Delay(100).ContinueWith(t =>
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
