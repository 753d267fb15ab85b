using DradaVio.MsgModels;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace DradaVio.Utils
{
    /// <summary>
    /// Sends messages to the analytics server off the caller's thread. A failed send is cached in
    /// the database folder for ReportOldRecords to resend.
    /// </summary>
    public class PostClient
    {
        private static string _host = "https://data.vendor.example/api/report";

        public static PostClient Instance { get; } = new PostClient();

        /// <summary>
        /// Beijing time of the last successful heartbeat, per database folder.
        /// </summary>
        public ConcurrentDictionary<string, DateTime> SucHeart { get; } = new ConcurrentDictionary<string, DateTime>();

        public void Post(BelviLixAnalysisParamModel model, string dbFolder)
        {
            // Serialized here, so a resent message gives the same text as its cached copy.
            var json = JsonConvert.SerializeObject(model);
            var isDebug = OutPutWindow.IsDebugModel;
            Task.Run(() =>
            {
                bool suc;
                try
                {
                    RestClient client = new RestClient(_host) { Timeout = 1000 * 30 };
                    RestRequest request = new RestRequest(Method.POST);
                    request.AddParameter("application/json", json, ParameterType.RequestBody);
                    suc = client.Execute(request).IsSuccessful;
                }
                catch (Exception e)
                {
                    suc = false;
                    BelviLixAnalysisManager.InvokeException(e);
                }
                if (isDebug)
                    OutPutWindow.AddDebugInfo($"{(suc ? "发送成功" : "发送失败")} {json}");
                try
                {
                    // A message that was cached is removed once sent; one that fails again
                    // replaces its cached copy rather than adding a second.
                    DBHelper.DeleteUploadFailString(json, dbFolder);
                    if (suc)
                    {
                        if (model.EventType == "heartbeat")
                        {
                            SucHeart[dbFolder] = EnvironmentHelper.GetBeijingTimeNow;
                        }
                    }
                    else
                    {
                        DBHelper.SetUploadFailString(json, dbFolder);
                    }
                }
                catch (Exception e)
                {
                    BelviLixAnalysisManager.InvokeException(e);
                }
            });
        }
    }
}
