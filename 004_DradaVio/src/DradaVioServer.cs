/*
 * Builds each analytics message through a BelviLixParamFactory and hands it to PostClient together
 * with the database folder name. ReportAppLaunch creates the factory, so every other method
 * depends on it having run, and a later launch replaces it. Messages other than the launch are
 * posted under the folder stored in the factory. ReportExceptionToGA works apart from PostClient:
 * it sends an event hit straight to the analytics collect endpoint with an HTTP GET.
 */
using Newtonsoft.Json;
using DradaVio.MsgModels;
using DradaVio.Utils;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace DradaVio
{
    internal class DradaVioServer
    {
        /// <summary>
        /// Holds the app name, version, channel, install times, VIP flag and database folder given
        /// at launch; it is null until ReportAppLaunch runs.
        /// </summary>
        private DradaVio.Utils.BelviLixParamFactory factory;

        public void ReportAppLaunch(string appName, string appVersion, string channelName, long firstInstall, long lastUpdate, string dbFolderName, bool isVip)
        {
            factory = new DradaVio.Utils.BelviLixParamFactory(appName, appVersion, channelName, firstInstall, lastUpdate, isVip, dbFolderName);
            var launchMsg = factory.GetModelByLaunchEvent();
            PostClient.Instance.Post(launchMsg, dbFolderName);
        }

        public void ReportOldRecords()
        {
            // Only failures stored on the current Beijing date are replayed; an empty array means
            // nothing is posted.
            var oldRecords = DBHelper.GetUploadFailStringForToday(factory._dbFolder);
            if (oldRecords.Length > 0)
            {
                foreach (var item in oldRecords)
                {
                    var model = JsonConvert.DeserializeObject<BelviLixAnalysisParamModel>(item);
                    PostClient.Instance.Post(model, factory._dbFolder);
                }
            }
        }

        public void NotifyVipChanged(bool isVip)
        {
            // Changes the VIP value inside the existing factory, so messages built afterwards
            // carry the new value.
            factory.UpdateVipValue(isVip);
        }

        public void ReportPageLoad(string pageName)
        {
            var loadPageMsg = factory.GetModelByPageLoaded(pageName);
            PostClient.Instance.Post(loadPageMsg, factory._dbFolder);
        }

        public void ReportPurchase(string category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource)
        {
            // A null source is replaced with a fixed default string; an empty string is sent
            // unchanged.
            if (purchaseSource == null)
            {
                purchaseSource = "直接购买";
            }

            var purchaseMsg = factory.GetModelByPurchase(category, amount, unit, channel, orderNo, suc, purchaseSource);
            PostClient.Instance.Post(purchaseMsg, factory._dbFolder);
        }
        public void ReportException(string exception)
        {
            var exceptionMsg = factory.GetModelByException(exception);
            PostClient.Instance.Post(exceptionMsg, factory._dbFolder);
        }

        public void ReportHeartBeat()
        {
            // Skips the heartbeat when PostClient holds a success time for this folder on the
            // current Beijing date, so once today's heartbeat is recorded the remaining loop
            // rounds of the day send nothing.
            if (PostClient.Instance.SucHeart.TryGetValue(factory._dbFolder, out var suc))
            {
                if (suc.Date == EnvironmentHelper.GetBeijingTimeNow.Date)
                {
                    return;
                }
            }
            var hearMsg = factory.GetModelByHeartBeat();
            PostClient.Instance.Post(hearMsg, factory._dbFolder);
        }


        public void ReportCustomEvent(string eventName, List<(string Key, object Value)> eventParams)
        {
            var customMsg = factory.GetModelByCustomEvent(eventName, eventParams);
            PostClient.Instance.Post(customMsg, factory._dbFolder);
        }
        internal void ReportExceptionToGA(string gaAppName, string gaAppUAID, Exception obj)
        {
            string url = "http://www.google-analytics.com/collect";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("dp", HttpUtility.UrlEncode(gaAppName));
            dic.Add("v", "1");//api版本号
            dic.Add("tid", gaAppUAID);//谷歌分析ID
            dic.Add("cid", this.factory.GetUserId());//用户唯一标识ID
            dic.Add("t", "event");//事件类型
            // The category carries the exception type name; for example, an
            // InvalidOperationException gives exception_belvilix_InvalidOperationException.
            dic.Add("ec", "exception_belvilix_" + obj.GetType().Name);//事件类别
            dic.Add("ea", HttpUtility.UrlEncode(obj.Message));//事件名称
            dic.Add("el", HttpUtility.UrlEncode(obj.StackTrace));//事件标签
            dic.Add("ev", "100");//事件值
            // The app name, message and stack trace are URL-encoded, so an '&' or '=' in them
            // stays inside its field.
            var content = string.Join("&", dic.Select(v => v.Key + "=" + v.Value));
            RestClient client = new RestClient();
            RestRequest request = new RestRequest(url + "?" + content);
            // The request is sent synchronously and its response is not checked.
            client.Execute(request);
        }
    }
}
