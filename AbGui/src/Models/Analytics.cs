/*
 * Counts events of the program (started, uninstalled, promotion shown or clicked, ...) in G's
 * settings, each key at most once per run of the program. AnalyticsTools hands the counters to the
 * API call; when the API reports them saved, AnalyticsSentSucessfully takes the sent counts off, so
 * what was counted after the sending stays for the next one.
 */
using System.Collections.Generic;
using AbSettings;

namespace AbGui.Models
{
    public static class Analytics
    {
        /// <summary>
        /// Days between two sendings of the counters.
        /// </summary>
        public const int AnalyticsSendInterval = 7;

        private const string KeyPrefix = "SettingKey_A_";

        private static readonly object s_lock = new object();
        private static readonly HashSet<string> s_countedThisRun = new HashSet<string>();
        private static Dictionary<string, int> s_sent = new Dictionary<string, int>();

        public static void IncrementOnce(string key, int by)
        {
            lock (s_lock)
            {
                if (!s_countedThisRun.Add(key))
                {
                    return;
                }
                G.Sk.SetEntry(KeyPrefix + key, G.Sk.GetValue(KeyPrefix + key, 0) + by);
            }
        }

        /// <summary>
        /// Reads the stored counters and remembers them as the ones being sent (none: nothing is sent).
        /// </summary>
        internal static SortedDictionary<string, int> TakeCountersForSending(bool none)
        {
            lock (s_lock)
            {
                var counters = new SortedDictionary<string, int>();
                if (!none)
                {
                    foreach (var entry in G.Sk.GetEntriesThatStartWith(KeyPrefix))
                    {
                        int count;
                        if (int.TryParse(entry.Value, out count) && count != 0)
                        {
                            counters[entry.Key.Substring(KeyPrefix.Length)] = count;
                        }
                    }
                }
                s_sent = new Dictionary<string, int>(counters);
                return counters;
            }
        }

        public static void AnalyticsSentSucessfully()
        {
            lock (s_lock)
            {
                foreach (var sent in s_sent)
                {
                    var left = G.Sk.GetValue(KeyPrefix + sent.Key, 0) - sent.Value;
                    if (left > 0)
                    {
                        G.Sk.SetEntry(KeyPrefix + sent.Key, left);
                    }
                    else
                    {
                        G.Sk.RemoveEntry(KeyPrefix + sent.Key);
                    }
                }
                s_sent = new Dictionary<string, int>();
            }
        }
    }
}
