/*
 * Builds analytics messages. The constructor fixes the app, version, channel, install and update
 * times and a database folder. Every GetModelBy method goes through CreateModel, which stamps
 * those values, the current VIP flag, the user id, Beijing time and a serial number, and the
 * method then adds the event's own field. Only the VIP flag changes after construction, through
 * UpdateVipValue, so models built after a purchase carry the new value. Each built model asks
 * DBHelper.GetUpdateSerialNo for its number, keyed by "BelviLixParam", the folder and the version.
 */
using DradaVio.MsgModels;
using System.Collections.Generic;

namespace DradaVio.Utils
{
    /// <summary>
    /// Builds one message per event, each carrying the app, the user and the day's serial number.
    /// </summary>
    public class BelviLixParamFactory
    {
        private readonly string _appName;
        private readonly string _appVersion;
        private readonly string _channelName;
        private readonly long _firstInstall;
        private readonly long _lastUpdate;
        /// <summary>
        /// _isVip and _userId are the only mutable fields: _isVip changes through UpdateVipValue,
        /// and _userId is filled on first use.
        /// </summary>
        private bool _isVip;
        private string _userId;
        /// <summary>
        /// Database folder for the user id and serial numbers; it is internal, so other code in the
        /// assembly can read it.
        /// </summary>
        internal readonly string _dbFolder;

        public BelviLixParamFactory(string appName, string appVersion, string channelName, long firstInstall, long lastUpdate, bool isVip, string dbFolder)
        {
            _appName = appName;
            _appVersion = appVersion;
            _channelName = channelName;
            _firstInstall = firstInstall;
            _lastUpdate = lastUpdate;
            _isVip = isVip;
            _dbFolder = dbFolder;
        }

        public void UpdateVipValue(bool isVip)
        {
            _isVip = isVip;
        }

        /// <summary>
        /// Made once and kept in the folder's database, so it is the same on every run.
        /// </summary>
        public string GetUserId()
        {
            // Reads the database once per factory and keeps the result; if DBHelper returns null,
            // the lookup repeats on the next call.
            return _userId ?? (_userId = DBHelper.GetUserId(_dbFolder));
        }

        public BelviLixAnalysisParamModel GetModelByLaunchEvent()
        {
            return CreateModel("launch", "launch");
        }

        public BelviLixAnalysisParamModel GetModelByPageLoaded(string pageName)
        {
            // Page events put the page name both in EventName and in PageName.
            var model = CreateModel("page", pageName);
            model.PageName = pageName;
            return model;
        }

        public BelviLixAnalysisParamModel GetModelByPurchase(string category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource)
        {
            var model = CreateModel("purchase", "purchase");
            model.Purchase = new PurchaseEventParamModel()
            {
                Category = category,
                Amount = amount,
                Unit = unit,
                Channel = channel,
                OrderNo = orderNo,
                Suc = suc,
                PurchaseSource = purchaseSource
            };
            return model;
        }

        public BelviLixAnalysisParamModel GetModelByException(string exception)
        {
            var model = CreateModel("exception", "exception");
            model.Exception = exception;
            return model;
        }

        public BelviLixAnalysisParamModel GetModelByHeartBeat()
        {
            return CreateModel("heartbeat", "heartbeat");
        }

        public BelviLixAnalysisParamModel GetModelByCustomEvent(string eventName, List<(string Key, object Value)> eventParams)
        {
            // Custom events take their EventName from the caller under the fixed type "custom";
            // CustomParams is always a new dictionary, empty when eventParams is empty.
            var model = CreateModel("custom", eventName);
            model.CustomParams = new Dictionary<string, object>();
            // A repeated key keeps its last value.
            foreach (var item in eventParams)
            {
                model.CustomParams[item.Key] = item.Value;
            }
            return model;
        }

        private BelviLixAnalysisParamModel CreateModel(string eventType, string eventName)
        {
            // Time uses the EnvironmentHelper Beijing clock rather than local time, so the day
            // behind the serial numbers is the same wherever the program runs.
            return new BelviLixAnalysisParamModel()
            {
                AppName = _appName,
                AppVersion = _appVersion,
                ChannelName = _channelName,
                FirstInstall = _firstInstall,
                LastUpdate = _lastUpdate,
                IsVip = _isVip,
                UserId = GetUserId(),
                Time = EnvironmentHelper.GetBeijingTimeNow.ToString("yyyy-MM-dd HH:mm:ss"),
                SerialNo = DBHelper.GetUpdateSerialNo("BelviLixParam", _dbFolder, _appVersion),
                EventType = eventType,
                EventName = eventName
            };
        }
    }
}
