/*
 * Shared account and payment types: which account service is in use, the login or pay method, the
 * loading states of login and privileges, a price item that sorts by price, a purchase result, the
 * logged-in user, and static settings that pay-server requests read. Most AccountConfig values are
 * set at run time through their public setters. The two WeChat keys are instead read from
 * app.config when AccountConfig is first used.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace EasyPay
{
    /// <summary>
    /// Which account service an account talks to; BaseUserAccount subclasses report it through
    /// AccountType, and PayResult carries it back.
    /// </summary>
    public enum UserAccountType
    {
        Nation,
        Mircosoft
    }

    /// <summary>
    /// 登录方式，也用作支付方式
    /// </summary>
    public enum LoginType
    {
        Wechat,
        Alipay
    }

    /// <summary>
    /// BaseUserAccount starts CurrentLoginStatus at Fail, so before any login attempt the state
    /// reads as failed rather than Loading.
    /// </summary>
    public enum LoginStatus
    {
        Loading,
        Suc,
        Fail
    }

    public enum PrivilegeStatus
    {
        Loading,
        Suc,
        Fail
    }

    /// <summary>
    /// 一个价格项。默认排序按价格从低到高。
    /// </summary>
    public class PrivilegeItem : IComparable<PrivilegeItem>
    {
        public string Key { get; set; }
        public string Price { get; set; }
        public string Title { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Zero counts as unset, and SortPrice then falls back to parsing Price.
        /// </summary>
        public double DigitalPrice { get; set; }
        public int? VIPType { get; set; }

        /// <summary>
        /// DigitalPrice, or where it is not set, Price read as a number.
        /// </summary>
        private double SortPrice => DigitalPrice == 0 && double.TryParse(Price, out var price) ? price : DigitalPrice;

        /// <summary>
        /// Orders by SortPrice, so sorting Privileges puts the cheapest first; e.g. DigitalPrice 0
        /// with Price "19.9" sorts as 19.9, ahead of DigitalPrice 30, while DigitalPrice 0 with a
        /// Price that does not parse sorts as 0.
        /// </summary>
        public int CompareTo(PrivilegeItem other)
        {
            return SortPrice.CompareTo(other.SortPrice);
        }
    }

    public class PayResult
    {
        public bool IsSuccess { get; set; }
        public UserAccountType UserAccountType { get; set; }

        /// <summary>
        /// 支付二维码
        /// </summary>
        public string SuccessMessage { get; set; }
    }

    public class UserInfo
    {
        public string ShowName { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// NotifyPurchased sets this true after a successful purchase, and App reads it for the
        /// launch report.
        /// </summary>
        public bool IsVIP { get; set; }
        public string ExpiredDate { get; set; }

        /// <summary>
        /// 缓存时间
        /// </summary>
        public DateTime UpdateDate { get; set; }
        public List<string> functions { get; set; }
    }

    public static class AccountConfig
    {
        public static string ALILogin_WebURL_Arg_APPID { get; set; }
        /// <summary>
        /// LantanexJsonModel.Create reads the package name, channel, version code and salt for
        /// every pay-server request; the salt goes only into the MD5 sign, never into a body field.
        /// </summary>
        public static string Lantanex_AUTH_PackageName { get; set; }
        public static string Lantanex_AUTH_Salt { get; set; }
        public static string Lantanex_ChannelName { get; set; }
        public static string Lantanex_AUTH_PackageVersionCode { get; set; }

        /// <summary>
        /// Initialize does not take the WeChat login keys: they come from the host's app.config
        /// appSettings, under the same names.
        /// </summary>
        public static string WeChatLogin_WebURL_Arg_APPID { get; set; } = ConfigurationManager.AppSettings["WeChatLogin_WebURL_Arg_APPID"];
        /// <summary>
        /// Like the APPID above, this is read once when AccountConfig is first used; later edits to
        /// app.config are not seen unless the setter is called.
        /// </summary>
        public static string WeChatLogin_AUTHURL_Arg_Secret { get; set; } = ConfigurationManager.AppSettings["WeChatLogin_AUTHURL_Arg_Secret"];
    }
}
