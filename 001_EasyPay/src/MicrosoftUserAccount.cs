/*
 * Connects an account abstraction to the Windows Store: it logs in the first locally authenticated
 * local Windows user, reads add-on licenses to set VIP status and expiry, lists purchasable
 * add-ons as PrivilegeItem values, and runs purchases. GetUserLogin builds the StoreContext that
 * listing and purchasing share, so a login must succeed first; the listing method performs that
 * login itself when the context is null. Purchase binds the context to the process's main window
 * before asking the Store to buy, then reports the outcome through NotifyPurchased and
 * AnalysisReportHelper.
 */
using NetPower.AnalysisReport;
using NetPower.Common;
using NetPower.Common.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Data.Json;
using Windows.Services.Store;
using Windows.System;

namespace EasyPay
{
    
    public class MicrosoftUserAccount : BaseUserAccount
    {
       
       
        internal MicrosoftUserAccount()
        {


        }
        /// <summary>
        /// The Windows user chosen by GetUserLogin, which the store context is created for.
        /// </summary>
        User microsoftUser { get; set; }
        /// <summary>
        /// Shared by listing, purchasing and window binding; null until a login has succeeded.
        /// </summary>
        StoreContext microsoftStoreContext { get; set; }
        public override UserAccountType AccountType => UserAccountType.Mircosoft;


        /// <summary>
        /// Sets CurrentLPrivilegeStatus to Loading, then to Fail or Suc; exceptions are rethrown
        /// and leave it at Loading.
        /// </summary>
        async Task<bool> DoGetAllPrivilegeItem()
        {
            try
            {


                CurrentLPrivilegeStatus = PrivilegeStatus.Loading;
                if (microsoftStoreContext == null)
                {
                    if (!await DefaultUserLoginAsync())
                    {
                        CurrentLPrivilegeStatus = PrivilegeStatus.Fail;
                        return false;
                    }

                }

                List<PrivilegeItem> load = new List<PrivilegeItem>();
                // Queries add-ons of all three Store product kinds; an empty result counts as
                // failure rather than an empty list.
                StoreProductQueryResult result = await microsoftStoreContext.GetAssociatedStoreProductsAsync(new string[] { "Durable", "Consumable", "Subscription" });
                if (result.Products.Count == 0)
                {
                    CurrentLPrivilegeStatus = PrivilegeStatus.Fail;
                    return false;
                }
                foreach (var data in result.Products.OrderByDescending(x => x.Value.Skus[0].CustomDeveloperData))
                {
                    StoreProduct product = data.Value;
                    // Products whose description is exactly "HIDDEN" are kept out of the list.
                    if (product.Description == "HIDDEN")
                    {
                        continue;
                    }
                    JsonObject privilegeItemJson = JsonObject.Parse(product.ExtendedJsonData)["DisplaySkuAvailabilities"].GetArray()[0].GetObject();
                    double DigitalPrice = privilegeItemJson["Availabilities"].GetArray()[0].GetObject()["OrderManagementData"].GetObject()["Price"].GetObject()["ListPrice"].GetNumber();
                    JsonObject Sku = privilegeItemJson["Sku"].GetObject();
                    // Three specific store IDs get VIP types 12, 1 and 13, which
                    // GetPrivilegeCategory maps to Day, Year and Month; every other product stays
                    // 0, meaning NotVip.
                    int VIPType = 0;
                    if (product.StoreId == "9NMS5F8GBBVQ")
                    {
                        VIPType = 12;
                    }
                    if (product.StoreId == "9NHXH90M4WFB")
                    {
                        VIPType = 1;
                    }

                    if (product.StoreId == "9P7ZT7ZNNNW1")
                    {
                        VIPType = 13;
                    }
                    PrivilegeItem privilegeItem = new PrivilegeItem()
                    {
                        Key = product.StoreId,
                        Price = product.Price.FormattedPrice,
                        Title = product.Title,
                        Unit = product.Price.CurrencyCode,
                        DigitalPrice = DigitalPrice,
                        VIPType = VIPType,
                    };
                    load.Add(privilegeItem);
                }


                // The final order depends on how PrivilegeItem compares itself, not on the order
                // built above.
                this.Privileges = load.OrderBy(v => v).ToArray();
                CurrentLPrivilegeStatus = PrivilegeStatus.Suc;
                return true;

            }
            catch (Exception ex)
            {
                throw;
            }



        }

        /// <summary>
        /// Any value other than 1, 12 or 13, including 0, yields NotVip.
        /// </summary>
        public PrivilegeCategory GetPrivilegeCategory(int vipType)
        {
            switch (vipType)
            {
                case 1:
                    return PrivilegeCategory.Year;
                case 12:
                    return PrivilegeCategory.Day;
                case 13:
                    return PrivilegeCategory.Month;
            }
            return PrivilegeCategory.NotVip;
        }


        public override Task<bool> GetAllPrivilegeItem()
        {
            return DoGetAllPrivilegeItem();
        }



        /// <summary>
        /// Requires a prior successful login so microsoftStoreContext is set; VIPType.Value assumes
        /// the item came from the listing, which always fills VIPType.
        /// </summary>
        async Task<PayResult> DoPurchase(PrivilegeItem privilegeItem)
        {
            try
            {
                StorePurchaseResult result = await microsoftStoreContext.RequestPurchaseAsync(privilegeItem.Key);
                if (result.Status == StorePurchaseStatus.Succeeded && result.ExtendedError == null)
                {
                    // Price is sent in hundredths, truncated by the int cast; a DigitalPrice of
                    // 4.5 gives 450. Each call creates a fresh GUID, so the notification and the
                    // report carry different IDs.
                    this.NotifyPurchased((int)(privilegeItem.DigitalPrice * 100), privilegeItem.Unit, privilegeItem.VIPType.GetValueOrDefault(), "microsoft", Guid.NewGuid().ToString(), isSuc: true);
                    AnalysisReportHelper.Report_VipBuy(this.GetPrivilegeCategory(privilegeItem.VIPType.Value), (int)(privilegeItem.DigitalPrice * 100), privilegeItem.Unit, "microsoft", Guid.NewGuid().ToString(), true, "直接购买");
                }
                // AlreadyPurchased also counts as success but sends no purchase notification or
                // report.
                if (result.Status == StorePurchaseStatus.Succeeded && result.ExtendedError == null || result.Status == StorePurchaseStatus.AlreadyPurchased)
                {
                    return new PayResult() { IsSuccess = true, UserAccountType = UserAccountType.Mircosoft };
                }
                // Reached for any other status, and also for Succeeded with an ExtendedError set,
                // which is logged as a failed purchase.
                AnalysisReportHelper.Report_VipBuy(this.GetPrivilegeCategory(privilegeItem.VIPType.Value), (int)(privilegeItem.DigitalPrice * 100), privilegeItem.Unit, "microsoft", Guid.NewGuid().ToString(), false, "直接购买");
                return new PayResult() { IsSuccess = false, UserAccountType = UserAccountType.Mircosoft };

            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// The window must be bound before the Store purchase dialog is requested.
        /// </summary>
        public override Task<PayResult> Purchase(PrivilegeItem privilegeItem)
        {
            // 必须关联窗体 
            this.AssociationWindow();

            return DoPurchase(privilegeItem);
        }


        async Task<bool> GetUserLogin()
        {
            try
            {
                this.CurrentLoginStatus = LoginStatus.Loading;

                User[] users = (await Windows.System.User.FindAllAsync()).ToArray();
                // Takes the first locally authenticated local user; if none exists, login fails
                // without touching the store context.
                var microsoftUser = users.Where(p => p.AuthenticationStatus == UserAuthenticationStatus.LocallyAuthenticated && p.Type == UserType.LocalUser).FirstOrDefault();
                if (microsoftUser != null)
                {
                    this.User = new UserInfo();

                    this.microsoftUser = microsoftUser;
                    string FirstName = await microsoftUser.GetPropertyAsync("FirstName") as string;
                    string LastName = await microsoftUser.GetPropertyAsync("LastName") as string;
                    // A missing name property comes back null, which concatenates as empty, so a
                    // user with no names shows a single space.
                    this.User.ShowName = FirstName + " " + LastName;
                    this.User.UserName = FirstName + " " + LastName;
                    microsoftStoreContext = StoreContext.GetForUser(this.microsoftUser);
                    List<StoreLicense> storeLicenses = new List<StoreLicense>();
                    StoreAppLicense appLicense = await microsoftStoreContext.GetAppLicenseAsync();

                    // Add-on licenses ordered latest expiration first, so First() is the
                    // longest-lasting one.
                    var item = appLicense
                        .AddOnLicenses
                        .Where(v => v.Value != null)
                        .OrderByDescending(x => x.Value.ExpirationDate.DateTime);
                    if (item != null && item.Count() > 0)
                    {
                        var expireTime = item.First().Value.ExpirationDate.DateTime;
                        // The license must last at least until midnight starting tomorrow; one
                        // expiring at any time today leaves IsVIP at its default and ExpiredDate
                        // unset.
                        if (expireTime >= DateTime.Now.Date.AddDays(1))
                        {
                            this.User.IsVIP = true;
                            this.User.ExpiredDate = item.First().Value.ExpirationDate.DateTime.ToString("yyyy-MM-dd");
                        }
                    }
                    else
                    {
                        // Only the no-license case sets IsVIP explicitly.
                        this.User.IsVIP = false;
                    }
                    this.CurrentLoginStatus = LoginStatus.Suc;
                    return true;
                }
                else
                {
                    this.CurrentLoginStatus = LoginStatus.Fail;
                    return await Task.FromResult(false);
                }

            }
            catch (Exception ex)
            {

                throw;
            }

        }


        public override Task<bool> UserLoginAsync()
        {
            return GetUserLogin();
        }
        void AssociationWindow()
        {
            // The store context is cast to the COM interface declared below so it can be given an
            // owner window; with a null context, the Initialize call fails.
            IInitializeWithWindow initWithWinRT = (IInitializeWithWindow)(object)microsoftStoreContext;
            //IInitializeWithWindow初始化方法 hwnd这里是窗体的句柄 指针类型
            IntPtr hwnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

            initWithWinRT.Initialize(hwnd);
            //后面就可以用microsoftStoreContext调用微软提供的方法
        }
        /// <summary>
        /// Logout is not supported for this account type and always reports false.
        /// </summary>
        public override bool UserLogoutAsync()
        {
            return false;
        }

        /// <summary>
        /// The default login and UserLoginAsync run the same Windows-user lookup.
        /// </summary>
        public override Task<bool> DefaultUserLoginAsync()
        {
            return GetUserLogin();
        }

        /// <summary>
        /// Listing by price IDs always returns false for Store accounts.
        /// </summary>
        public override async Task<bool> GetAllPrivilegeItem(string[] priceIds)
        {
            return await Task.FromResult(false);
        }
        /// <summary>
        /// The GUID identifies the IInitializeWithWindow COM interface, used to bind Store dialogs
        /// to a desktop window handle.
        /// </summary>
        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }

        public override Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false)
        {
            throw new NotImplementedException();
        }

        public override Task<bool> GetUserInfo()
        {
            throw new NotImplementedException();
        }

        public override Task<bool> GetUserInfo(bool ChangeLoginStatus)
        {
            throw new NotImplementedException();
        }

        public override Task<string> CreatCodeStr(PrivilegeItem privilegeItem, LoginType payType)
        {
            throw new NotImplementedException();
        }

        public override async Task<bool> ThirdPartLoginAsync()
        {
            return await Task.Run(() =>
            {
                return false;
            });
        }

        public override async Task<bool> ThirdPartAutoLoginAsync(bool useCache = true)
        {
            return await Task.FromResult(true);
        }
    }
}
