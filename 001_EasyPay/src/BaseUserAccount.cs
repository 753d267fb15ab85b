using System;
using System.Threading.Tasks;
using DradaVio;
using EasyPay.Tool;
using Newtonsoft.Json;

namespace EasyPay
{
    /// <summary>
    /// 程序使用的账户
    /// </summary>
    public interface IUserAccount
    {
        Task<bool> ThirdPartAutoLoginAsync(bool useCache = true);
    }

    /// <summary>
    /// 账户基类：登录与权益状态、用户、价格列表、用户缓存
    /// </summary>
    public abstract class BaseUserAccount : IUserAccount
    {
        private const string UserCacheKey = "userCache";

        public abstract UserAccountType AccountType { get; }

        public LoginStatus CurrentLoginStatus { get; protected set; } = LoginStatus.Fail;

        public PrivilegeStatus CurrentLPrivilegeStatus { get; protected set; } = PrivilegeStatus.Fail;

        public UserInfo User { get; protected set; }

        public PrivilegeItem[] Privileges { get; protected set; }

        /// <summary>
        /// 用户选择的登录方式，在 ThirdPartLoginAsync 之前设置
        /// </summary>
        public LoginType CurrentLoginType { get; set; }

        /// <summary>
        /// 用户选择的支付方式，在 Purchase 之前设置
        /// </summary>
        public LoginType CurrentPayType { get; set; }

        public abstract Task<bool> GetAllPrivilegeItem();

        public abstract Task<bool> GetAllPrivilegeItem(string[] priceIds);

        public abstract Task<PayResult> Purchase(PrivilegeItem privilegeItem);

        public abstract Task<bool> UserLoginAsync();

        public abstract bool UserLogoutAsync();

        public abstract Task<bool> DefaultUserLoginAsync();

        public abstract Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false);

        public abstract Task<bool> GetUserInfo();

        public abstract Task<bool> GetUserInfo(bool ChangeLoginStatus);

        public abstract Task<string> CreatCodeStr(PrivilegeItem privilegeItem, LoginType payType);

        public abstract Task<bool> ThirdPartLoginAsync();

        public abstract Task<bool> ThirdPartAutoLoginAsync(bool useCache = true);

        protected LoginType GetLoginType()
        {
            return CurrentLoginType;
        }

        protected LoginType GetPayType()
        {
            return CurrentPayType;
        }

        /// <summary>
        /// Keeps User, dated now, across runs; ThirdPartAutoLoginAsync trusts it for 7 days.
        /// </summary>
        protected void SetUserCache()
        {
            User.UpdateDate = DateTime.Now;
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue(UserCacheKey, JsonConvert.SerializeObject(User));
        }

        /// <summary>
        /// Null when no user is kept, or when logout has emptied the saved token.
        /// </summary>
        protected UserInfo GetUserCache()
        {
            var localData = LocalDataFactory.GetLocalDataByCurrentEnv();
            var json = localData.GetValue(UserCacheKey);
            if (string.IsNullOrEmpty(json) || string.IsNullOrEmpty(localData.GetValue("token")))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<UserInfo>(json);
        }

        /// <summary>
        /// A successful purchase makes the user a VIP, here and in the analytics reports. The sale
        /// itself is reported by the caller.
        /// </summary>
        protected void NotifyPurchased(int amount, string unit, int vipType, string channel, string orderNo, bool isSuc)
        {
            if (isSuc)
            {
                if (User != null)
                {
                    User.IsVIP = true;
                }
                BelviLixAnalysisManager.NotifyVipChanged(true);
            }
        }
    }
}
