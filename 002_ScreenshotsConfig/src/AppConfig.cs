using System.Windows;
using Screenshots.HelpersLib;

namespace Screenshots.Config
{
    /// <summary>
    /// <para>描述: 系统总体配置.</para>
    /// </summary>
    public class AppConfig
    {
        //AppVersion
        public static readonly string AppVersion = Application.ResourceAssembly.GetName().Version.ToString();

        public static string InstallRegPath = @"HKEY_CURRENT_USER\Software\TorlaVex\Screenshots\Install";
        public static string ABTestRegPath = @"HKEY_CURRENT_USER\Software\TorlaVex\Screenshots\ABTest";
        public static string UserRegPath= @"HKEY_CURRENT_USER\Software\TorlaVex\Screenshots\User";

        private const string AppRegPath = @"HKEY_CURRENT_USER\Software\TorlaVex\Screenshots";

        public const string GoodsConfig_URL = "https://config.example/pc-config/Screenshots/Screenshots_GoodsConfig.json";
      
        /// <summary>
        /// Returns true only when the install key has no true "first_lanuch" value.
        /// </summary>
        public static bool IsFirstRun()
        {
            bool launchedBefore;
            // A missing value or one that does not parse as a bool leaves this false, so it counts
            // as a first run.
            bool.TryParse(UserConfigureHelper.GetRegistryKeyValue(InstallRegPath, "first_lanuch")?.ToString(), out launchedBefore);
            //修改第一次运行标记
            if (!launchedBefore)
            {
                // Writing the flag here means a second call returns false, so read the result once
                // per launch.
                UserConfigureHelper.SetRegistryKey(InstallRegPath, "first_lanuch", true);
            }

            return !launchedBefore;
        }
    }
    class UserConfig
    {
    }
}
