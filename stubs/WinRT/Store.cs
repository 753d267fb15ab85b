// Stand-in for the Windows Runtime types of Windows.Services.Store, which no package serves for
// net48. The Store answers unpaid: no products, no add-on licences, every purchase NotPurchased.
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Windows.System;

namespace Windows.Services.Store
{
    public sealed class StoreContext : MarshalByRefObject
    {
        /// <summary>
        /// The owner window given through IInitializeWithWindow.
        /// </summary>
        internal IntPtr OwnerWindow { get; set; }

        public static StoreContext GetForUser(User user)
        {
            return (StoreContext)new InitializeWithWindowProxy(new StoreContext()).GetTransparentProxy();
        }

        public Task<StoreProductQueryResult> GetAssociatedStoreProductsAsync(IEnumerable<string> productKinds)
        {
            return Task.FromResult(new StoreProductQueryResult(new Dictionary<string, StoreProduct>()));
        }

        public Task<StorePurchaseResult> RequestPurchaseAsync(string storeId)
        {
            return Task.FromResult(new StorePurchaseResult(StorePurchaseStatus.NotPurchased));
        }

        public Task<StoreAppLicense> GetAppLicenseAsync()
        {
            return Task.FromResult(new StoreAppLicense(new Dictionary<string, StoreLicense>()));
        }
    }

    /// <summary>
    /// Lets a StoreContext be cast to the COM interface IInitializeWithWindow, as the Windows
    /// Runtime object can be; Initialize keeps the owner window, other calls reach the context.
    /// </summary>
    internal sealed class InitializeWithWindowProxy : RealProxy, IRemotingTypeInfo
    {
        private static readonly Guid IInitializeWithWindowId = new Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1");

        private readonly StoreContext target;

        public InitializeWithWindowProxy(StoreContext target) : base(typeof(StoreContext))
        {
            this.target = target;
        }

        public string TypeName { get; set; } = typeof(StoreContext).FullName;

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInstanceOfType(target) || (fromType.IsInterface && fromType.GUID == IInitializeWithWindowId);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            if (call.MethodBase.DeclaringType.GUID == IInitializeWithWindowId)
            {
                target.OwnerWindow = (IntPtr)call.Args[0];
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
            return RemotingServices.ExecuteMessage(target, call);
        }
    }

    public sealed class StoreProductQueryResult
    {
        internal StoreProductQueryResult(IReadOnlyDictionary<string, StoreProduct> products)
        {
            Products = products;
        }

        public IReadOnlyDictionary<string, StoreProduct> Products { get; }
    }

    /// <summary>
    /// The Store of this stand-in lists no product, so none is ever made.
    /// </summary>
    public sealed class StoreProduct
    {
        public IReadOnlyList<StoreSku> Skus { get; }
        public string Description { get; }
        public string ExtendedJsonData { get; }
        public string StoreId { get; }
        public StorePrice Price { get; }
        public string Title { get; }
    }

    public sealed class StoreSku
    {
        public string CustomDeveloperData { get; }
    }

    public sealed class StorePrice
    {
        public string FormattedPrice { get; }
        public string CurrencyCode { get; }
    }

    public enum StorePurchaseStatus
    {
        Succeeded,
        AlreadyPurchased,
        NotPurchased,
        NetworkError,
        ServerError
    }

    public sealed class StorePurchaseResult
    {
        internal StorePurchaseResult(StorePurchaseStatus status)
        {
            Status = status;
        }

        public StorePurchaseStatus Status { get; }
        public Exception ExtendedError { get; }
    }

    public sealed class StoreAppLicense
    {
        internal StoreAppLicense(IReadOnlyDictionary<string, StoreLicense> addOnLicenses)
        {
            AddOnLicenses = addOnLicenses;
        }

        public IReadOnlyDictionary<string, StoreLicense> AddOnLicenses { get; }
    }

    /// <summary>
    /// The Store of this stand-in holds no add-on licence, so none is ever made.
    /// </summary>
    public sealed class StoreLicense
    {
        public DateTimeOffset ExpirationDate { get; }
    }
}
