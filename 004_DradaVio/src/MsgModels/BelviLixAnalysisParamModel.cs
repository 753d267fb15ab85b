using System.Collections.Generic;

namespace DradaVio.MsgModels
{
    /// <summary>
    /// One analytics message: the app and user it comes from, then the event. Only the field of its
    /// own event is filled (PageName, Exception, Purchase or CustomParams).
    /// </summary>
    public class BelviLixAnalysisParamModel
    {
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string ChannelName { get; set; }
        public long FirstInstall { get; set; }
        public long LastUpdate { get; set; }
        public bool IsVip { get; set; }
        public string UserId { get; set; }

        /// <summary>
        /// Beijing time, "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// The message's number within the Beijing day and version, from 0.
        /// </summary>
        public int SerialNo { get; set; }

        public string EventType { get; set; }
        public string EventName { get; set; }
        public string PageName { get; set; }
        public string Exception { get; set; }
        public PurchaseEventParamModel Purchase { get; set; }
        public Dictionary<string, object> CustomParams { get; set; }
    }

    public class PurchaseEventParamModel
    {
        public enum PurchaseCategory
        {
            NotVip,
            Day,
            Month,
            Year
        }

        /// <summary>
        /// The PurchaseCategory's number as text.
        /// </summary>
        public string Category { get; set; }
        public int Amount { get; set; }
        public string Unit { get; set; }
        public string Channel { get; set; }
        public string OrderNo { get; set; }
        public bool Suc { get; set; }
        public string PurchaseSource { get; set; }
    }
}
