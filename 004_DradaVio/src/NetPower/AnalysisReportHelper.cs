/*
 * Program-level analytics reports: a VIP purchase, with its privilege category translated to the
 * analytics category, and a hotkey change sent as a custom event with one hotkey parameter.
 */
using DradaVio;
using DradaVio.MsgModels;
using NetPower.Common;
using System.Collections.Generic;

namespace NetPower.AnalysisReport
{
    /// <summary>
    /// The program's reports, sent through BelviLixAnalysisManager.
    /// </summary>
    public static class AnalysisReportHelper
    {
        public static void Report_VipBuy(PrivilegeCategory category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource)
        {
            BelviLixAnalysisManager.ReportPurchase(ToPurchaseCategory(category), amount, unit, channel, orderNo, suc, purchaseSource);
        }

        public static void Report_ChangeHotkeyString(string hotkeyString)
        {
            BelviLixAnalysisManager.ReportCustomEvent("ChangeHotkeyString", new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("hotkey", hotkeyString)
            });
        }

        /// <summary>
        /// Matches by name rather than casting, because the two enums list their members in
        /// different orders: PrivilegeCategory.Year is 0, while 0 is PurchaseCategory.NotVip and
        /// Year is 3, so a cast would mislabel a year purchase. Any value not listed, NotVip
        /// included, becomes NotVip.
        /// </summary>
        private static PurchaseEventParamModel.PurchaseCategory ToPurchaseCategory(PrivilegeCategory category)
        {
            switch (category)
            {
                case PrivilegeCategory.Year:
                    return PurchaseEventParamModel.PurchaseCategory.Year;
                case PrivilegeCategory.Day:
                    return PurchaseEventParamModel.PurchaseCategory.Day;
                case PrivilegeCategory.Month:
                    return PurchaseEventParamModel.PurchaseCategory.Month;
                default:
                    return PurchaseEventParamModel.PurchaseCategory.NotVip;
            }
        }
    }
}
