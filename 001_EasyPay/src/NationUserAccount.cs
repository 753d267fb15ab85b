/*
 * Runs sign-in and payment for the non-UWP account against the vendor pay server, with WeChat or
 * Alipay as the third-party identity. Third-party login opens a modal WebBrowser on LoginURL and
 * captures the callback URL in the Navigating handler. It then pulls a code or user id from that
 * URL's query and exchanges it for a server user record. Token login instead posts the access
 * token kept in local data and falls back to the stored UserKey. Each successful login saves the
 * refreshed token and fills User, which the purchase path later reads to request a payment QR code
 * through one shared RestClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using EasyPay.JsonModel;
using EasyPay.Model;
using EasyPay.Tool;
using EasyPay.Until;
using Newtonsoft.Json;
using RestSharp;

namespace EasyPay
{
    /// <summary>
    /// Login state lives in instance fields shared between the UI-thread dialog and the background
    /// tasks: LoginType picks the WeChat or Alipay branch everywhere, userKey holds the third-party
    /// id, accessToken the server credential and redirectUlr the captured callback URL.
    /// </summary>
    public class NationUserAccount : BaseUserAccount
    {
        /// <summary>
        /// 登录类型
        /// </summary>
        protected LoginType LoginType;

        /// <summary>
        /// Backing store for UserKey: the WeChat openid, the Alipay userId from the callback query,
        /// or the server userId after a token login; cleared on logout.
        /// </summary>
        private string userKey;

        /// <summary>
        /// WinINet option that ends the current browser session, discarding session cookies shared
        /// by WebBrowser controls in this process.
        /// </summary>
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        [DllImport("wininet.dll", EntryPoint = "InternetSetOption", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// 微信登录在这一页跳转到微信协议页面
        /// </summary>
        protected string LoginURL
        {
            // Chosen by LoginType, so LoginType must be set before this is read; each redirect
            // address here must match what NavigationURLIsMatch looks for, or the dialog never
            // closes by itself.
            get
            {
                if (LoginType == LoginType.Wechat)
                {
                    return $"https://open.weixin.qq.com/connect/qrconnect?appid={AccountConfig.WeChatLogin_WebURL_Arg_APPID}&redirect_uri={UrlEncode("https://www.vendor.example")}&response_type=code&scope=snsapi_login&state=STATE#wechat_redirect";
                }
                else
                {
                    return $"https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id={AccountConfig.ALILogin_WebURL_Arg_APPID}&scope=auth_user&redirect_uri={UrlEncode( "https://pay.vendor.example/appPay/api/authorize/callback/alipay")}";
                }
            }
        }

        /// <summary>
        /// Last outTradeId returned by a QR code request, also appended to the local order list by
        /// AddOrder.
        /// </summary>
        private string OrderNo { get; set; }

        /// <summary>
        /// 用户认证手段
        /// </summary>
        protected string UserKey
        {
            get
            {
                return userKey;
            }
            set
            {
                userKey = value;
            }
        }

        /// <summary>
        /// 接口访问权限凭证
        /// </summary>
        private string accessToken { get; set; }

        #region - 基本属性 -

        public override UserAccountType AccountType
        {
            get
            {
                return UserAccountType.Nation;
            }
        }

        /// <summary>
        /// One client serves every request of this account; each call waits at most 1000 * 30 =
        /// 30000 ms.
        /// </summary>
        protected RestClient restClient = new RestClient()
        {
            Timeout = 1000 * 30
        };
        #endregion

        public NationUserAccount()
        {
            // Makes typed calls report a failed JSON parse as an error, which IsResultOK then
            // treats as a failed result.
            restClient.FailOnDeserializationError = true;
            // Restores the token saved by SaveToken in an earlier run, so GetUserInfoByToken can
            // log in without a dialog.
            accessToken = LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("token");
        }

        private bool GetWeChatUserKeyByUserID(string userID)
        {
            // The userID argument is the authorization code taken from the WeChat redirect,
            // exchanged together with the app id and secret from AccountConfig; AddParamToURL
            // appends with '&', which works because the base URL already carries a query.
            RestRequest restRequest = new RestRequest(AddParamToURL("https://api.weixin.qq.com/sns/oauth2/access_token?grant_type=authorization_code"
                    , new KeyValuePair<string, string>("appid", AccountConfig.WeChatLogin_WebURL_Arg_APPID)
                    , new KeyValuePair<string, string>("secret", AccountConfig.WeChatLogin_AUTHURL_Arg_Secret)
                    , new KeyValuePair<string, string>("code", userID)));
            // Forces the JSON deserializer regardless of the content type the server reports, so
            // Data is filled from the body.
            restRequest.OnBeforeDeserialization = resp => { resp.ContentType = "application/json"; };

            WechatLoginJsonModel wechatLoginModel = restClient.Get<WechatLoginJsonModel>(restRequest).Data;

            // A null model from a failed call and a response without openid both end here with
            // false and leave UserKey unchanged.
            if (string.IsNullOrEmpty(wechatLoginModel?.openid))
            {
                return false;
            }
            UserKey = wechatLoginModel.openid;

            return true;
        }

        /// <summary>
        /// 使用token登录
        /// </summary>
        /// <returns></returns>
        public Task<bool> GetUserInfoByToken()
        {
            // Runs entirely on the thread pool; any exception, such as a null body or a missing
            // data object, is swallowed and yields false.
            return Task.Run(() =>
            {
                try
                {
                // Without a saved token nothing is tried, so the fallback to UserKey below is
                // never reached in this case.
                if (!string.IsNullOrEmpty(accessToken))
                {
                    LantanexJsonModel tokenLoginModel = LantanexJsonModel.GetUserTokenLoginModel(accessToken);

                    RestRequest restRequest = new RestRequest("https://pay.vendor.example/appPay/api/user/info/tokenLogin", Method.POST, DataFormat.Json);
                    restRequest.AddJsonBody(tokenLoginModel);
                    // Deserializes the raw body with Newtonsoft instead of a typed RestSharp call,
                    // so the HTTP status is not checked here; only the succ flag decides the
                    // branch.
                    var lantanexWrapUserInfoModel = Newtonsoft.Json.JsonConvert.DeserializeObject<LantanexWrapUserInfoJsonModel>(restClient.Post(restRequest).Content);

                    if (lantanexWrapUserInfoModel.succ)
                    {
                        UserInfoJsonModel userInfoJsonModel = lantanexWrapUserInfoModel.data;
                        var hasID = userInfoJsonModel.userId;
                        var isr = userInfoJsonModel.isR;
                        string expireDate = string.Empty;

                        // A missing or unparsable timeExpire leaves ExpiredDate empty; a parsable
                        // one is cut to the yyyy-MM-dd form.
                        if (DateTime.TryParse(userInfoJsonModel.timeExpire, out var realExpireDate))
                        {
                            expireDate = realExpireDate.ToString("yyyy-MM-dd");
                        }

                        // After a token login UserName and UserKey both hold the server userId,
                        // while ShowName comes from the value SaveFalseUserName stored at the last
                        // third-party login.
                        UserKey = userInfoJsonModel.userId;
                        User = new UserInfo()
                        {
                            ExpiredDate = expireDate,
                            IsVIP = isr,
                            UserName = UserKey,
                            ShowName = GetFalseUserName()
                        };

                        // Keeps the default functions of the new UserInfo when the server sends
                        // none.
                        if (userInfoJsonModel.functions != null)
                        {
                            User.functions = userInfoJsonModel.functions;
                        }

                        // Persists the token the server returns so the next start uses the newest
                        // one; blank values are ignored by SaveToken.
                        SaveToken(userInfoJsonModel.accessToken);
                        SetUserCache();
                        return true;
                    }
                    else
                    {
                        //第二次就会进入，依据userKey获取用户信息
                        if (this.LoginType == LoginType.Wechat)
                        {
                            // Rejected token: retries through threePartiesLogin with whatever id
                            // UserKey currently holds, wrapped according to this instance's
                            // LoginType.
                            tokenLoginModel = LantanexJsonModel.GetWechatUserInfoModel(UserKey);
                        }
                        else
                        {
                            tokenLoginModel = LantanexJsonModel.GetALIUserInfoModel(UserKey);
                        }

                        return GetUserInfo(tokenLoginModel);
                    }
                }
                else
                {
                    return false;
                }
                }
                catch (Exception ex)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// 显示web浏览器
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private bool? OpenLoginWeb(string url)
        {
            // Builds a fixed 480 by 560 modal window owned by the application's main window, so
            // this must run on the UI thread.
            window = new Window()
            {
                Height = 560,
                Width = 480,
                ResizeMode = ResizeMode.NoResize,
            };
            window.Owner = System.Windows.Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            webBrowser = new WebBrowser();
            // Navigating watches for the callback URL; Navigated hides script errors once the
            // ActiveX browser exists.
            webBrowser.Navigating += WebBrowser_Navigating;
            webBrowser.Navigated += WebBrowser_Navigated;
            window.Content = webBrowser;
            webBrowser.Navigate(url);
            // Blocks until WebBrowser_Navigating sets DialogResult to true, or the user closes the
            // window, which returns false; redirectUlr is set only when a callback URL was seen.
            var result = window.ShowDialog();
            // A new window and browser are created on each call, so event handlers never carry
            // over between logins.
            webBrowser.Dispose();
            return result;
        }

        /// <summary>
        /// URL中文需要转码，否则会无法重定向。
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string UrlEncode(string str)
        {
            StringBuilder sb = new StringBuilder();
            // Every UTF-8 byte, letters included, becomes a percent sign plus its hex digits; for
            // example 'a' is byte 97 and becomes %61.
            byte[] byStr = System.Text.Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < byStr.Length; i++)
            {
                sb.Append(@"%" + Convert.ToString(byStr[i], 16));
            }

            return (sb.ToString());
        }

        private WebBrowser webBrowser;

        /// <summary>
        /// 判断是否进入回调或者重定向地址
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private bool NavigationURLIsMatch(Uri url)
        {
            // The test runs on the URL about to be navigated to, before that page loads.
            if (this.LoginType == LoginType.Wechat)
            {
                //QR code的回调URL地址
                return url.OriginalString.Contains("https://www.vendor.example");
            }
            else
            {
                // For Alipay only the pay host with the root path counts, so pages on that host
                // with other paths do not end the dialog.
                bool match = url.OriginalString.Contains("https://pay.vendor.example") && url.AbsolutePath == "/";
                if (match)
                {
                    // Ends the WinINet session at the callback, so session cookies from this
                    // Alipay sign-in are dropped before the next dialog opens.
                    InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
                }
                return match;
            }
        }

        /// <summary>
        /// 在URL中添加参数
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        protected string AddParamToURL(string URL, params KeyValuePair<string, string>[] keyValues)
        {
            // Appends each pair as &key=value with no encoding, so the URL must already contain a
            // query; a base ending in ?a=1 plus the pair (b, 2) gives ?a=1&b=2.
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var item in keyValues)
            {
                stringBuilder.Append("&" + item.Key + "=" + item.Value);
            }
            return URL + stringBuilder.ToString();
        }

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // Called after each navigation because the underlying COM browser may not exist before
            // the first one.
            SuppressScriptErrors(webBrowser, true);
        }

        private Window window;

        /// <summary>
        /// Callback URL captured by WebBrowser_Navigating, then read and reset to null by
        /// ThirdPartLoginAsync.
        /// </summary>
        private Uri redirectUlr;

        /// <summary>
        /// 设置该WebBrowser是否显示脚本错误信息
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="silent"></param>
        public static void SuppressScriptErrors(WebBrowser browser, bool silent)
        {
            // Reads the COM browser held in a private field of the WPF WebBrowser by reflection;
            // if the field or its value is missing, nothing changes.
            System.Reflection.FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2",
                                                                System.Reflection.BindingFlags.Instance |
                                                                System.Reflection.BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
            {
                return;
            }

            object objComWebBrowser = fiComWebBrowser.GetValue(browser);
            if (objComWebBrowser == null)
            {
                return;
            }

            // Sets the COM browser's Silent property, which keeps script error dialogs from
            // appearing.
            objComWebBrowser.GetType().InvokeMember("Silent",
                                                   System.Reflection.BindingFlags.SetProperty, null,
                                                   objComWebBrowser, new object[] { silent });
        }

        /// <summary>
        /// Passes only a 200 response with no transport or parse error and non-null Data; when T
        /// has a public succ property its value must also read as true, while types without succ
        /// pass on those checks alone.
        /// </summary>
        private bool IsResultOK<T>(IRestResponse<T> restResponse)
        {
            //返回状态为OK
            if (restResponse.StatusCode == System.Net.HttpStatusCode.OK && restResponse.ErrorException == null
                && restResponse.Data != null)
            {
                var succProp = typeof(T).GetProperty("succ", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

                if (succProp != null)
                {
                    // Goes through ToString and bool.TryParse, so a bool true or the string "true"
                    // counts; anything unparsable counts as failure.
                    var succ = bool.TryParse(succProp.GetValue(restResponse.Data).ToString(), out bool result) && result;

                    if (succ)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }


        #region 用户的基本功能

        public override Task<bool> GetAllPrivilegeItem()
        {
            // Created cold and started explicitly below, which behaves like Task.Run here.
            var task = new Task<bool>(() =>
            {
                // Status moves from Loading to Suc or Fail so the UI can follow the request.
                CurrentLPrivilegeStatus = PrivilegeStatus.Loading;
                var getPriceItemModel = LantanexJsonModel.GetPriceItemModel();
                RestRequest restRequest = new RestRequest("https://pay.vendor.example/appPay/api/pay/price/getPrice", Method.POST, DataFormat.Json);
                restRequest.AddJsonBody(getPriceItemModel);
                var restResponse = restClient.Post<LantanexWrapPrivilegeJsonModel>(restRequest);

                if (IsResultOK<LantanexWrapPrivilegeJsonModel>(restResponse))
                {
                    var priceItems = restResponse.Data;

                    // Maps server price items to PrivilegeItem and sorts them by PrivilegeItem's
                    // own comparison; this overload leaves DigitalPrice unset.
                    Privileges = priceItems.data.Select((v) => new PrivilegeItem()
                    {
                        Key = v.functionId,
                        Price = v.price.ToString(),
                        Title = v.subject,
                        VIPType = v.buyCount,
                    })
                    .OrderBy((v) => v)
                    .ToArray();

                    CurrentLPrivilegeStatus = PrivilegeStatus.Suc;
                    return true;
                }
                else
                {
                    CurrentLPrivilegeStatus = PrivilegeStatus.Fail;
                    return false;
                }
            });
            task.Start();
            return task;
        }

        public override Task<bool> GetAllPrivilegeItem(string[] priceIds)
        {
            return Task.Run(() =>
            {
                CurrentLPrivilegeStatus = PrivilegeStatus.Loading;

                // Same request as the parameterless overload restricted to the given price ids,
                // and it also fills DigitalPrice with the numeric price.
                LantanexJsonModel getPriceItemModel = LantanexJsonModel.GetPriceItemModel(priceIds);

                RestRequest restRequest = new RestRequest("https://pay.vendor.example/appPay/api/pay/price/getPrice", Method.POST, DataFormat.Json);
                restRequest.AddJsonBody(getPriceItemModel);
                var restResponse = restClient.Post<LantanexWrapPrivilegeJsonModel>(restRequest);

                if (IsResultOK<LantanexWrapPrivilegeJsonModel>(restResponse))
                {
                    LantanexWrapPrivilegeJsonModel lantanexWrapPrivilegeJsonModel = restResponse.Data;

                    Privileges = lantanexWrapPrivilegeJsonModel.data.Select((v) => new PrivilegeItem()
                    {
                        Key = v.functionId,
                        Price = v.price.ToString(),
                        DigitalPrice = v.price,
                        Title = v.subject,
                        VIPType = v.buyCount,
                    })
                    .OrderBy((v) => v)
                    .ToArray();

                    CurrentLPrivilegeStatus = PrivilegeStatus.Suc;
                    return true;
                }
                else
                {
                    CurrentLPrivilegeStatus = PrivilegeStatus.Fail;
                    return false;
                }
            });
        }

        public override Task<PayResult> Purchase(PrivilegeItem privilegeItem)
        {
            // The payment channel comes from GetPayType, independent of the login type.
            LoginType payType = GetPayType();

            return Purchase(privilegeItem, payType);
        }

        /// <summary>
        /// 获取支付二维码并返回支付结果
        /// </summary>
        /// <param name="privilegeItem"></param>
        /// <param name="payType"></param>
        /// <returns></returns>
        private Task<PayResult> Purchase(PrivilegeItem privilegeItem, LoginType payType)
        {
            return Task.Run(() =>
            {
                string qrCode = GetPurchaseQRCode(privilegeItem, payType);

                // An empty string from GetPurchaseQRCode marks a failed request; otherwise the QR
                // content travels in SuccessMessage.
                if (string.IsNullOrEmpty(qrCode))
                {
                    return new PayResult()
                    {
                        IsSuccess = false,
                        UserAccountType = AccountType
                    };
                }
                else
                {
                    return new PayResult()
                    {
                        IsSuccess = true,
                        UserAccountType = AccountType,
                        SuccessMessage = qrCode
                    };
                }
            });
        }

        /// <summary>
        /// 设置accessToken
        /// </summary>
        /// <param name="value"></param>
        protected void SaveToken(string value)
        {
            // Blank values never overwrite the saved token; a non-blank one is written to local
            // data even when unchanged.
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (value != accessToken)
                {
                    accessToken = value;
                }
                LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("token", value);
            }
        }

        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="lantanexJsonModel"></param>
        /// <returns></returns>
        protected bool GetUserInfo(LantanexJsonModel lantanexJsonModel)
        {
            // Common end point of both third-party paths and the token fallback; the model carries
            // the WeChat or Alipay id.
            RestRequest restRequest = new RestRequest("https://pay.vendor.example/appPay/api/user/info/threePartiesLogin", Method.POST, DataFormat.Json);
            restRequest.AddJsonBody(lantanexJsonModel);

            var restResponse = restClient.Post<LantanexWrapUserInfoJsonModel>(restRequest);

            if (IsResultOK<LantanexWrapUserInfoJsonModel>(restResponse))
            {
                var lantanexWrapUserInfoModel = restResponse.Data;
                var ID = lantanexWrapUserInfoModel.data.userId;
                var isr = lantanexWrapUserInfoModel.data.isR;
                // Unlike the token path, an unparsable timeExpire is kept as the raw server string
                // rather than emptied.
                var expireDate = lantanexWrapUserInfoModel.data.timeExpire;

                if (DateTime.TryParse(lantanexWrapUserInfoModel.data.timeExpire, out var realExpireDate))
                {
                    expireDate = realExpireDate.ToString("yyyy-MM-dd");
                }

                SaveToken(lantanexWrapUserInfoModel.data.accessToken);
                // Stores the server userId so a later token login can show it as ShowName.
                SaveFalseUserName(lantanexWrapUserInfoModel.data.userId);
                // UserName is the third-party key here but the server userId after a token login,
                // and GetPurchaseQRCode sends UserName with each order.
                User = new UserInfo()
                {
                    ExpiredDate = expireDate,
                    IsVIP = isr,
                    ShowName = ID,
                    UserName = UserKey
                };

                // SetUserCache feeds GetUserCache, whose entry ThirdPartAutoLoginAsync accepts for
                // seven days.
                SetUserCache();
                return true;
            }
            else
            {
                return false;
            }
        }

        protected string GetPurchaseQRCode(PrivilegeItem privilegeItem, LoginType userAccountType)
        {
            // Needs User set and privilegeItem.VIPType non-null, since it reads User.UserName and
            // VIPType.Value; the subject joins title and channel, so title Month with channel X
            // gives Month-X.
            var lantanexJsonModel = LantanexJsonModel.GetPayQRCodeModel(User.UserName, privilegeItem.Price, privilegeItem.Title + "-" + AccountConfig.Lantanex_ChannelName, privilegeItem.VIPType.Value);
            string url = null;
            if (userAccountType == LoginType.Wechat)
            {
                url = "https://pay.vendor.example/appPay/api/weixin/order/getQrCode";
            }
            else
            {
                url = "https://pay.vendor.example/appPay/api/alipay/order/getQrCode";
            }

            RestRequest restRequest = new RestRequest(url, Method.POST, DataFormat.Json);
            restRequest.AddJsonBody(lantanexJsonModel);
            var restResponse = restClient.Post<LantanexWrapPurchaseJsonModel>(restRequest);

            if (IsResultOK(restResponse))
            {
                // The order id is recorded before the QR choice, and AddOrder ignores a missing
                // one.
                this.OrderNo = restResponse.Data.data?.outTradeId;
                AddOrder(OrderNo);
                // Uses code_url when present and falls back to qr_code when code_url is null.
                if (restResponse.Data.data.code_url == null)
                {
                    return restResponse.Data.data.qr_code;
                }
                else
                {
                    return restResponse.Data.data.code_url;
                }
            }
            else
            {
                // Empty rather than null is what Purchase checks to report failure.
                return string.Empty;
            }
        }

        public void AddOrder(string purchaseOrder)
        {
            //随机订单号生成本地存储
            if (string.IsNullOrWhiteSpace(purchaseOrder))
            {
                return;
            }
            LocalStorageOrderModel localStorageOrderModel = new LocalStorageOrderModel();
            // Reads the saved order list; when loading fails nothing is written and the order is
            // not recorded.
            var ret = JsonConfig.LoadConfig(ref localStorageOrderModel, null);
            if (ret.Item1)
            {
                var time = DateTime.Now;
                // UpLoadTime and the new entry's CreationTime share one timestamp.
                localStorageOrderModel.UpLoadTime = time;
                //开启列表
                if (localStorageOrderModel.OrderInfo == null)
                {
                    localStorageOrderModel.OrderInfo = new List<OrderInfo>();
                }
                localStorageOrderModel.OrderInfo.Add(new OrderInfo() { CreationTime = time, OrderNo = purchaseOrder });
                
                JsonConfig.SaveConfig(localStorageOrderModel, null, true);
            }
        }

        /// <summary>
        /// 在重定向的URL的Query属性查找关键字符串
        /// </summary>
        /// <param name="URL"></param>
        /// <returns></returns>
        protected bool GetUserInfoByRedirectURL(Uri URL)
        {
            if (LoginType == LoginType.Wechat)
            {
                // For WeChat the callback carries a one-time code that GetWeChatUserKeyByUserID
                // turns into the openid before the server login.
                var code = Get3rdUserPrimaryKeyValueByName(URL, "code");

                if (code != null && GetWeChatUserKeyByUserID(code))
                {
                    var lantanexJsonModel = LantanexJsonModel.GetWechatUserInfoModel(this.userKey);
                    return GetUserInfo(lantanexJsonModel);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                //获取UserKey
                userKey = Get3rdUserPrimaryKeyValueByName(URL, "userId");

                // For Alipay the userId query value was written straight to userKey above,
                // overwriting it with null when the query lacks it.
                if (userKey != null)
                {
                    var lantanexJsonModel = LantanexJsonModel.GetALIUserInfoModel(this.userKey);
                    return GetUserInfo(lantanexJsonModel);
                }
                else
                {
                    return false;
                }
            }
        }

        protected string Get3rdUserPrimaryKeyValueByName(Uri URL, string PrimayKeyName)
        {
            // Splits the query on '&' and takes the first pair whose name matches
            // case-insensitively, skipping pairs without exactly one '='; for
            // ?code=abc&state=STATE and name code the result is abc, and with no match it is null.
            var args = URL.Query.Replace("?", "").Split('&').FirstOrDefault(v =>
            {
                if (!string.IsNullOrWhiteSpace(v))
                {
                    var arg = v.Split('=');

                    if (arg.Length == 2 && arg[0].Equals(PrimayKeyName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            });

            if (args == null)
            {
                return null;
            }

            return args.Split('=')[1];
        }

        private void WebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (NavigationURLIsMatch(e.Uri))
            {
                // Stored on every match, even after the dialog result has been set.
                redirectUlr = e.Uri;

                //2次进来都不是
                if (!window.DialogResult.HasValue)
                {
                    // Setting DialogResult closes the modal window and makes ShowDialog in
                    // OpenLoginWeb return true.
                    window.DialogResult = true;

                    //避免被调用两次，很重要，因为这种方式第二次的时候，URL是一样的。可以理解为二次企图跳转
                    webBrowser.Navigating -= WebBrowser_Navigating;
                }
            }
        }

        public override bool UserLogoutAsync()
        {
            // Clears both the in-memory and the saved token, so the next GetUserInfoByToken
            // returns false without a request.
            accessToken = null;
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("token", "");
            userKey = null;
            User = null;
            CurrentLoginStatus = LoginStatus.Fail;
            return true;
        }

        /// <summary>
        /// Completes with the token login result and leaves CurrentLoginStatus untouched.
        /// </summary>
        public override async Task<bool> GetUserInfo()
        {
            return await GetUserInfoByToken();
        }

        public override Task<bool> ThirdPartLoginAsync()
        {
            // LoginType must be set first, since LoginURL, the Navigating check and the redirect
            // parsing all branch on it.
            this.LoginType = GetLoginType();

            // OpenLoginWeb runs synchronously on the caller's thread and returns only after the
            // dialog closes, so redirectUlr is settled before the task below reads it.
            CurrentLoginStatus = LoginStatus.Loading;
            //先打开登录窗口
            OpenLoginWeb(LoginURL);

            //再进行重定向URL判断
            return Task.Run(() =>
            {
                //直接关闭窗口
                if (redirectUlr == null)
                {
                    CurrentLoginStatus = LoginStatus.Fail;
                    return false;
                }
                else
                {
                    var result = GetUserInfoByRedirectURL(redirectUlr);
                    // Reset so that a later dialog closed by the user is not mistaken for a
                    // callback.
                    redirectUlr = null;
                    if (result)
                    {
                        CurrentLoginStatus = LoginStatus.Suc;
                        return result;
                    }
                    else
                    {
                        CurrentLoginStatus = LoginStatus.Fail;
                        return result;
                    }
                }

            });
        }

        /// <summary>
        /// 微信支付宝专用线程方法
        /// </summary>
        /// <param name="useCache"></param>
        /// <returns></returns>
        public async override Task<bool> ThirdPartAutoLoginAsync(bool useCache = true)
        {
            //打开缓存，那么判断缓存是否可用，7天内自动登录，可用时显示，否则再更新
            var userInfo = GetUserCache();
            // The cache counts while its day difference stays below 7, so an entry updated 3.5
            // days ago gives 3.5 and skips the network; with useCache false the token login always
            // runs.
            if (userInfo != null && useCache && new TimeSpan(DateTime.Now.Ticks).TotalDays - new TimeSpan(userInfo.UpdateDate.Ticks).TotalDays < 7)
            {
                this.User = userInfo;

                // Passes through Loading to Suc, as the network path does.
                CurrentLoginStatus = LoginStatus.Loading;
                CurrentLoginStatus = LoginStatus.Suc;

                return true;
            }

            //不使用缓存，那么直接更新用户信息
            CurrentLoginStatus = LoginStatus.Loading;
            // Without a usable cache the status follows the token login result.
            var isSuc = await GetUserInfoByToken();
            if (isSuc)
            {
                CurrentLoginStatus = LoginStatus.Suc;
            }
            else
            {
                CurrentLoginStatus = LoginStatus.Fail;
            }
            return isSuc;
        }

        public override Task<string> CreatCodeStr(PrivilegeItem privilegeItem, LoginType payType)
        {
            Utils.DeepClone(privilegeItem);
            // Returns the raw QR string, empty on failure, using the given pay type instead of
            // GetPayType.
            return Task.Run(() =>
            {
                return GetPurchaseQRCode(privilegeItem, payType);
            });
        }

        
        #endregion


        #region 使用Token 登录返回的

        public override Task<bool> GetUserInfo(bool ChangeLoginStatus)
        {
            // With ChangeLoginStatus false the status stays as it was; DefaultUserLoginAsync calls
            // it that way.
            return Task.Run(async () =>
            {
                bool isSuc = false;
                isSuc = await GetUserInfoByToken();

                //如果更改登录状态
                if (ChangeLoginStatus)
                {
                    if (isSuc)
                    {
                        // Same Loading then Suc sequence as the cached auto login.
                        CurrentLoginStatus = LoginStatus.Loading;
                        CurrentLoginStatus = LoginStatus.Suc;
                    }
                    else
                    {
                        CurrentLoginStatus = LoginStatus.Fail;
                    }
                }

                return isSuc;
            });
        }

        #endregion

        #region 备用登录

        public async override Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false)
        {
            try
            {
                // Completes with false every time.
                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {

                return false;
            }

        }


        #region 假的用户密码

        private string GetFalseUserName()
        {
            // Reads the server userId saved by SaveFalseUserName; it is used only as ShowName.
            return LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("falseName");
        }

        private void SaveFalseUserName(string falseUserName)
        {
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("falseName", falseUserName);
        }

        #endregion

        public async override Task<bool> DefaultUserLoginAsync()
        {
            return await GetUserInfo(false);
        }

        public async override Task<bool> UserLoginAsync()
        {
            return await Task.FromResult(false);
        }

        #endregion


        #region 获取历史订单

        public async Task<(bool, List<OrderModel> historyOrders)> GetHistoricalOrders()
        {
            // Runs the blocking request on the thread pool.
            return await Task.Run(LoadHistoricalOrders);
        }

        private (bool, List<OrderModel> historyOrders) LoadHistoricalOrders()
        {
            try
            {
                // Sends the same token body as token login, so it needs a saved accessToken.
                var lantanexJsonModels = LantanexJsonModel.GetUserTokenLoginModel(accessToken);

                RestRequest restRequest = new RestRequest("https://pay.vendor.example/appPay/api/user/info/getUserOrders", Method.POST, DataFormat.Json);
                restRequest.AddJsonBody(lantanexJsonModels);
                var restResponse = restClient.Post<UserOrdersModel>(restRequest);

                if (IsResultOK(restResponse))
                {
                    // An empty or missing list is reported as false with null, the same as a
                    // failed call or an exception.
                    if (restResponse.Data.data?.Count > 0)
                    {
                        return (true, restResponse.Data.data);
                    }
                }

                return (false, null);
            }
            catch (Exception ex)
            {

                return (false, null);
            }
        }

        #endregion
    }
}
