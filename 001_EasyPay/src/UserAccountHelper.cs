/*
 * Holds the process-wide account and the settings it needs: the static constructor picks
 * MicrosoftUserAccount in a UWP environment and NationUserAccount otherwise. Initialize copies
 * app-supplied ids, keys and version into AccountConfig and records the platform. Login and
 * payment requests read AccountConfig when they are built, so Initialize has to run before them.
 * ChangedChannelName maps a platform to a short code, and CloseAllVip raises an event for any open
 * VIP windows.
 */
using System;
using System.Windows;
using EasyPay.JsonModel;
using EasyPay.Tool;
using DradaVio.Utils;
using NetPower.Common.Enums;   

namespace EasyPay
{
    public class UserAccountHelper
    {
        private static string _channelName;

        /// <summary>
        /// 默认账户
        /// </summary>
        public static IUserAccount DefaultAccount
        {
            get;private set;
        }

        /// <summary>
        /// 关闭所有的VIP
        /// </summary>
        public static event Action<bool> CloseAllVipWindow;

        /// <summary>
        /// 当前渠道
        /// </summary>
        public static DataServicesPlatform CurrentPlatform { get; set; }

        /// <summary>
        /// 指定三方登录情况，来加载初始组件
        /// </summary>
        /// <param name="aliAPPID"></param>
        /// <param name="packageName"></param>
        /// <param name="authKey"></param>
        /// <param name="channelName"></param>
        public static void Initialize(string aliAPPID, string packageName,string authKey,string channelName, DataServicesPlatform Platform,string version)
        {
            // Only the Alipay app id, package name, salt, channel name and version are set here;
            // the WeChat app id and secret come from elsewhere.
            AccountConfig.ALILogin_WebURL_Arg_APPID = aliAPPID;
            AccountConfig.Lantanex_AUTH_PackageName = packageName;
            AccountConfig.Lantanex_AUTH_Salt = authKey;
            AccountConfig.Lantanex_ChannelName = channelName;
            AccountConfig.Lantanex_AUTH_PackageVersionCode = version;
            CurrentPlatform = Platform;
        }

        /// <summary>
        /// Runs before the first use of any static member, Initialize included, so DefaultAccount
        /// exists before AccountConfig is filled.
        /// </summary>
        static UserAccountHelper()
        {
            //默认账户
            if (EnvironmentHelper.IsUWPEnvironment)
            {
                DefaultAccount = new MicrosoftUserAccount();
            }
            else
            {
                DefaultAccount = new NationUserAccount();
            }
        }

        /// <summary>
        /// Maps each listed platform to its fixed code; any other value gives an empty string.
        /// </summary>
        public static string ChangedChannelName(DataServicesPlatform channel)
        {
            switch (channel)
            {
                //PPTV
                case DataServicesPlatform.PPTV:
                    return "WO";
                //爱奇艺
                case DataServicesPlatform.Qiyi:
                    return "WQ";
                //腾讯 
                case DataServicesPlatform.Tencent:
                    return "WT";
                //乐视
                case DataServicesPlatform.LTZHINA:
                    return "WL";
                //链接
                case DataServicesPlatform.LinkEXE:
                    return "WK";
                //优酷
                case DataServicesPlatform.Youku:
                    return "WN";
                case DataServicesPlatform.LMI:
                    return "WH";
                case DataServicesPlatform.LoogHOME:
                    return "WLC";
                case DataServicesPlatform.LoogLive:
                    return "WLL";
                //SEM
                case DataServicesPlatform.SEM:
                    return "SEM";
                //BSEM
                case DataServicesPlatform.BSEM:
                    return "BSEM";
                //360SEM
                case DataServicesPlatform.LoogHOME360SEM:
                    return "360SEM";
                //WMS
                case DataServicesPlatform.WMS:
                    return "WMS";
                default:
                    return "";
            }
        }

        /// <summary>
        /// 关闭所有的VIP
        /// </summary>
        public static void CloseAllVip()
        {
            // Passes true to every subscriber; nothing happens when none is attached.
            CloseAllVipWindow?.Invoke(true);
        }
    }
}
