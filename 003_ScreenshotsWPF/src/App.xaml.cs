/*
 * Starts the screenshot tool: it loads the language dictionary named by the saved Language setting
 * and shows the main window, plus the settings window on first run. It then sets up the account
 * service and tries an automatic login before reporting the launch. The report waits for the login
 * so it can carry the VIP flag; the windows are already shown, so a slow login delays only the
 * report.
 */
using DradaVio;
using DradaVio.Utils;
using EasyPay;
using NetPower.Common.Enums;
using Screenshots.Config;
using Screenshots.WPF.View;
using System;
using System.IO;
using System.Windows;

namespace Screenshots.WPF
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 产品名：统计的应用名和数据目录、账户服务的包名（与注册表 Software\TorlaVex\Screenshots 相同）
        /// </summary>
        private const string AppName = "Screenshots";

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var settings = WPF.Properties.Settings.Default;
            //语言文件，切换语言时 SettingWindow 替换其中的区域代码
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri($"pack://application:,,,/Screenshots.WPF;component/src/Languages/Language.{settings.Language}.xaml") });
            new MainWindow().Show();
            //第一次运行时打开设置窗口，让用户看到截图快捷键
            if (AppConfig.IsFirstRun())
            {
                new SettingWindow().Show();
            }
            //渠道未配置时为 DataServicesPlatform 的第一个值
            Enum.TryParse(settings.Channel, out DataServicesPlatform platform);
            UserAccountHelper.Initialize(settings.AliAppId, AppName, settings.AuthKey, UserAccountHelper.ChangedChannelName(platform), platform, AppConfig.AppVersion);
            // Uses the user cache by default; the result is not checked, and a failed login simply
            // reports the launch as non-VIP.
            await UserAccountHelper.DefaultAccount.ThirdPartAutoLoginAsync();
            //登录之后上报启动，带上是否 VIP；最后更新时间取程序文件的修改时间
            var isVip = (UserAccountHelper.DefaultAccount as BaseUserAccount)?.User?.IsVIP == true;
            // Last update is the application assembly's last write time, in UTC Unix seconds.
            BelviLixAnalysisManager.ReportAppLaunch(AppName, AppConfig.AppVersion, platform, DBHelper.GetFirstLauchTime(AppName), new DateTimeOffset(File.GetLastWriteTimeUtc(ResourceAssembly.Location)).ToUnixTimeSeconds(), AppName, isVip);
        }
    }
}
