using System.Collections.Generic;

namespace EasyPay.JsonModel
{
    // The pay server's answers: succ tells whether the call worked (IsResultOK reads it by name, so
    // it is a property), data holds the result.

    public class LantanexWrapUserInfoJsonModel
    {
        public bool succ { get; set; }
        public UserInfoJsonModel data { get; set; }
    }

    public class UserInfoJsonModel
    {
        public string userId { get; set; }

        /// <summary>
        /// 是否会员
        /// </summary>
        public bool isR { get; set; }
        public string timeExpire { get; set; }
        public string accessToken { get; set; }
        public List<string> functions { get; set; }
    }

    public class LantanexWrapPrivilegeJsonModel
    {
        public bool succ { get; set; }
        public List<PrivilegeJsonModel> data { get; set; }
    }

    public class PrivilegeJsonModel
    {
        public string functionId { get; set; }
        public double price { get; set; }
        public string subject { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public int buyCount { get; set; }
    }

    public class LantanexWrapPurchaseJsonModel
    {
        public bool succ { get; set; }
        public PurchaseJsonModel data { get; set; }
    }

    /// <summary>
    /// code_url is WeChat's QR code, qr_code Alipay's.
    /// </summary>
    public class PurchaseJsonModel
    {
        public string outTradeId { get; set; }
        public string code_url { get; set; }
        public string qr_code { get; set; }
    }

    /// <summary>
    /// WeChat's answer to the login code.
    /// </summary>
    public class WechatLoginJsonModel
    {
        public string openid { get; set; }
    }
}
