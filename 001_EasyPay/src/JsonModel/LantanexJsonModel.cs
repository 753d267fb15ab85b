using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace EasyPay.JsonModel
{
    /// <summary>
    /// A request body the pay server reads. Every request carries the app's package name, channel
    /// and version from AccountConfig, the Unix time and a sign made with the salt; each factory
    /// fills the rest of its own request, and what it leaves unset is sent as null.
    /// </summary>
    public class LantanexJsonModel
    {
        public string packageName { get; set; }
        public string channel { get; set; }
        public string versionCode { get; set; }
        public long timestamp { get; set; }

        /// <summary>
        /// MD5, in lower-case hex, of packageName, channel, versionCode, timestamp and the salt, joined.
        /// </summary>
        public string sign { get; set; }

        public string accessToken { get; set; }

        /// <summary>
        /// "wechat" or "alipay", with userKey the WeChat openid or the Alipay userId.
        /// </summary>
        public string loginType { get; set; }
        public string userKey { get; set; }

        public string[] functionIds { get; set; }

        public string userId { get; set; }
        public string price { get; set; }
        public string subject { get; set; }
        public int? buyCount { get; set; }

        public static LantanexJsonModel GetUserTokenLoginModel(string accessToken)
        {
            var model = Create();
            model.accessToken = accessToken;
            return model;
        }

        public static LantanexJsonModel GetWechatUserInfoModel(string openId)
        {
            var model = Create();
            model.loginType = "wechat";
            model.userKey = openId;
            return model;
        }

        public static LantanexJsonModel GetALIUserInfoModel(string aliUserId)
        {
            var model = Create();
            model.loginType = "alipay";
            model.userKey = aliUserId;
            return model;
        }

        /// <summary>
        /// 全部价格
        /// </summary>
        public static LantanexJsonModel GetPriceItemModel()
        {
            return Create();
        }

        /// <summary>
        /// 指定价格
        /// </summary>
        public static LantanexJsonModel GetPriceItemModel(string[] priceIds)
        {
            var model = Create();
            model.functionIds = priceIds;
            return model;
        }

        public static LantanexJsonModel GetPayQRCodeModel(string userName, string price, string subject, int vipType)
        {
            var model = Create();
            model.userId = userName;
            model.price = price;
            model.subject = subject;
            model.buyCount = vipType;
            return model;
        }

        private static LantanexJsonModel Create()
        {
            var model = new LantanexJsonModel()
            {
                packageName = AccountConfig.Lantanex_AUTH_PackageName,
                channel = AccountConfig.Lantanex_ChannelName,
                versionCode = AccountConfig.Lantanex_AUTH_PackageVersionCode,
                timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(model.packageName + model.channel + model.versionCode + model.timestamp + AccountConfig.Lantanex_AUTH_Salt));
                model.sign = string.Concat(hash.Select(b => b.ToString("x2")));
            }
            return model;
        }
    }
}
