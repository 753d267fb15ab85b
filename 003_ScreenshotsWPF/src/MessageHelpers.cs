using System;
using System.Drawing;
using System.Windows.Forms;

namespace Screenshots.WPF
{
    class MessageHelpers
    {

        public static void ShowBalloonTip(string message)
        {
            // A new icon is created on every call and never disposed.
            NotifyIcon notifyIcon = new NotifyIcon();
            System.Drawing.Icon.ExtractAssociatedIcon(AppDomain.CurrentDomain.BaseDirectory + "Screenshots.WPF.exe");
            notifyIcon.Icon = SystemIcons.Information;
            notifyIcon.BalloonTipTitle = "截图大师";
            notifyIcon.BalloonTipText = message;
            notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(3000);
            // Task.Delay is not awaited, so the icon is hidden almost at once rather than after
            // 100 ms.
            System.Threading.Tasks.Task.Run(() =>
            {
                System.Threading.Tasks.Task.Delay(100);
                notifyIcon.Visible = false;
            });
        }
    }
}
