/*
 * Builds the analytics text an API call sends as LogInfos: one "key=count" line per counter. It is
 * sent once the send interval has passed since the last successful sending (the time the API call's
 * analytics handler stores), or at once when asked without time restriction; otherwise it is empty.
 */
using System;
using System.Linq;
using AbGui.Models;
using AbSettings;

namespace AbGui.Tools
{
    public static class AnalyticsTools
    {
        public const string LastSentKey = "SettingKey_LAST_A_SENT_DATETIME";

        public static string CreateAnalyticsDataForApiCall(bool withoutTimeRestrictions)
        {
            var notYet = !withoutTimeRestrictions
                && DateTime.Now < G.Sk.GetValue(LastSentKey, DateTime.MinValue).AddDays(Analytics.AnalyticsSendInterval);
            var counters = Analytics.TakeCountersForSending(notYet);
            return string.Join("\n", counters.Select(counter => counter.Key + "=" + counter.Value));
        }
    }
}
