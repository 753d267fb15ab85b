/*
 * Static entry point the host app calls to report launches, page loads, custom events, purchases,
 * VIP changes and exceptions. Each call forwards to one shared DradaVioServer, and any exception
 * it throws is raised through ExceptionAction instead of reaching the caller. ReportAppLaunch must
 * run before the others because it builds the parameter factory that every other server call
 * reads. ReportAppLaunch also replays today's failed uploads and starts the background heartbeat
 * loop. RegisterThrowExceptionToGA hooks a handler onto ExceptionAction that forwards those
 * exceptions to the analytics collect endpoint.
 */
using DradaVio.MsgModels;
using DradaVio.Utils;
using NetPower.Common.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DradaVio
{
    public static class BelviLixAnalysisManager
    {
        /// <summary>
        /// Raised with every exception caught by the reporting methods and the heartbeat loop; with
        /// no subscriber the exception is simply dropped.
        /// </summary>
        public static event Action<Exception> ExceptionAction;

        /// <summary>
        /// One server instance shared by all calls; its factory stays null until ReportAppLaunch
        /// runs.
        /// </summary>
        private static DradaVioServer service = new DradaVioServer();
        private static string _gahost = "http://www.google-analytics.com/collect";
        private static string _gaAppId = string.Empty;
        private static string _gaAppName = string.Empty;

        public static void ReportPageLoad(string pageName)
        {
            try
            {
                service.ReportPageLoad(pageName);
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }
        public static void ReportCustomEvent(string eventName, List<KeyValuePair<string, object>> eventParams)
        {
            try
            {
                // Each key/value pair becomes a tuple in the same order; a null list is sent as an
                // empty list rather than skipping the event.
                if (eventParams != null)
                {

                    var lis = eventParams.Select(v => (v.Key, v.Value));
                    service.ReportCustomEvent(eventName, lis.ToList());
                }
                else
                {
                    service.ReportCustomEvent(eventName, new List<(string, object)>());
                }
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }
        public static void NotifyVipChanged(bool isVip)
        {
            try
            {
                service.NotifyVipChanged(isVip);
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }
        /// <summary>
        /// Wraps a plain message in a new Exception so subscribers always receive an Exception
        /// object.
        /// </summary>
        internal static void InvokeException(string exceptionMessage)
        {
            ExceptionAction?.Invoke(new Exception(exceptionMessage));
        }

        internal static void InvokeException(Exception exception)
        {
            ExceptionAction?.Invoke(exception);
        }

        public static void ReportAppLaunch(string appName, string appVersion, DataServicesPlatform channelName, long firstInstall, long lastUpdate, string dbFolderName, bool isVip)
        {
            try
            {
                // Order matters: this call creates the factory, ReportOldRecords then reads its
                // database folder, and the heartbeat loop starts last; every call to
                // ReportAppLaunch starts another heartbeat loop.
                service.ReportAppLaunch(appName, appVersion, channelName.ToString(), firstInstall, lastUpdate, dbFolderName, isVip);
                service.ReportOldRecords();
                ReportHeatbeat();
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }

        private static void ReportHeatbeat()
        {
            // The task is started at once and never awaited; an exception from a heartbeat is
            // raised through ExceptionAction and then ends the loop for good.
            new Task(async () =>
            {
                var lauchBJDate = EnvironmentHelper.GetBeijingTimeNow.Date;
                float sleepTime = 1.5f;
                int pow = 1;
                int random = 0;
                int sleepMilliseconds;
                while (true)
                {
                    try
                    {
                        service.ReportHeartBeat();
                    }
                    catch (Exception e)
                    {
                        InvokeException(e);
                        break;
                    }
                    pow++;
                    // The wait grows as 1.5 to the power pow seconds plus the daily offset; pow is
                    // already 2 before the first wait, so with offset 0 the waits run 2250 ms,
                    // 3375 ms, 5062 ms and so on.
                    sleepMilliseconds = (int)(Math.Pow(sleepTime, pow) * 1000) + random * 1000;
                    // If the wait would run past Beijing midnight, it is cut to end at midnight,
                    // so a long backoff never delays the first heartbeat of the next day.
                    if (EnvironmentHelper.GetBeijingTimeNow.AddMilliseconds(sleepMilliseconds).Date > lauchBJDate)
                    {
                        sleepMilliseconds = (int)Math.Abs((lauchBJDate.AddDays(1) - EnvironmentHelper.GetBeijingTimeNow).TotalMilliseconds);
                    }
                    await Task.Delay(sleepMilliseconds);
                    // After midnight the backoff restarts from pow 1, so the next wait is again
                    // 2250 ms plus the new offset.
                    if (EnvironmentHelper.GetBeijingTimeNow.Date > lauchBJDate)
                    {
                        lauchBJDate = EnvironmentHelper.GetBeijingTimeNow.Date;
                        pow = 1;
                        // A new offset each day, in seconds from 1 to 299, differing between clients.
                        random = new Random().Next(1, 300);
                    }
                }
            }
                , TaskCreationOptions.LongRunning).Start();
        }

        public static void ReportPurchase(PurchaseEventParamModel.PurchaseCategory category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource)
        {
            try
            {
                // The enum is sent as its numeric value in text; for example, a category with
                // value 2 becomes "2".
                service.ReportPurchase(((int)category).ToString(), amount, unit, channel, orderNo, suc, purchaseSource);
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }
        public static void ReportException(Exception exception)
        {
            string msg = string.Empty;
            // Walks the inner-exception chain outermost first, appending each message and stack
            // trace.
            while (exception != null)
            {
                msg += "Message:" + exception.Message + " \r\n Stack:" + exception.StackTrace;
                exception = exception.InnerException;
            }
            // Caps the report at 200 characters, so in a long chain the inner exceptions are often
            // cut off.
            if (msg.Length > 200)
            {
                msg = msg.Substring(0, 200);
            }
            try
            {
                service.ReportException(msg);
            }
            catch (Exception e)
            {
                InvokeException(e);
            }
        }

        public static void RegisterThrowExceptionToGA(string gaAppId, string gaAppName)
        {
            _gaAppId = gaAppId;
            _gaAppName = gaAppName;
            // Each call adds another subscription, so registering twice sends each exception
            // twice; the handler reads the user id from the factory, so ReportAppLaunch must have
            // run.
            ExceptionAction += BelviLixAnalysisManager_ExceptionAction;
        }

        private static void BelviLixAnalysisManager_ExceptionAction(Exception obj)
        {
            service.ReportExceptionToGA(_gaAppName, _gaAppId, obj);
        }
    }
}
