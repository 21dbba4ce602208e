/*
 * Tests the analytics counters: Analytics.IncrementOnce counts a key once per run on top of the
 * stored count, AnalyticsTools.CreateAnalyticsDataForApiCall hands the counts out as key=count
 * lines once the send interval has passed (or at once when asked), and AnalyticsSentSucessfully
 * clears only what was handed out.
 */
using System;
using System.IO;
using AbGui.Models;
using AbGui.Tools;
using AbSettings;
using Xunit;
using ZenviRio;
using ZenviRio.Managers;

namespace Tests.AbGui
{
    // The counters live in G's settings: each test gets its own settings file. Analytics remembers the
    // keys it counted in this run, so every test counts keys of its own.
    [Collection("G")]
    public class AnalyticsTests : IDisposable
    {
        /// <summary>
        /// A temporary folder per instance holds the settings file and is deleted in Dispose.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "AbGuiTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _a = "a" + Guid.NewGuid().ToString("N");
        private readonly string _b = "b" + Guid.NewGuid().ToString("N");

        public AnalyticsTests()
        {
            G.Sk = new SettingsKeeper(ManagerType.Ini, "AbGuiTests", _dir);
        }

        public void Dispose()
        {
            // G.Sk is emptied before the folder goes, so no later code writes into a deleted
            // folder.
            G.Sk = null;
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void KeyIsCountedOncePerRunOnTopOfEarlierRuns()
        {
            // The stored key is "SettingKey_A_" plus the key. From the stored 3, IncrementOnce(_a,
            // 2) gives 5, and the second call for _a is ignored, so _a reports 5.
            G.Sk.SetEntry("SettingKey_A_" + _a, 3); // counted in earlier runs
            Analytics.IncrementOnce(_a, 2);
            Analytics.IncrementOnce(_a, 5);
            Analytics.IncrementOnce(_b, 1);

            // Counters are reported in the order they were counted, joined by '\n'.
            Assert.Equal(_a + "=5\n" + _b + "=1", AnalyticsTools.CreateAnalyticsDataForApiCall(true));
        }

        [Theory]
        [InlineData(null, false, true)] // never sent
        [InlineData(1, false, false)]
        [InlineData(Analytics.AnalyticsSendInterval + 1, false, true)]
        [InlineData(1, true, true)]
        public void DataIsGivenOnceTheIntervalHasPassedOrWithoutTimeRestriction(int? daysSinceSent, bool withoutTimeRestrictions, bool sent)
        {
            // Without a stored send time, the data counts as never sent and is given out. Sent 1
            // day ago, it is held back; sent AnalyticsSendInterval + 1 days ago, it is given; and
            // withoutTimeRestrictions gives it regardless of the time.
            if (daysSinceSent.HasValue)
            {
                G.Store.Set(AnalyticsTools.LastSentKey, DateTime.Now.AddDays(-daysSinceSent.Value));
            }
            Analytics.IncrementOnce(_a, 1);

            Assert.Equal(sent ? _a + "=1" : "", AnalyticsTools.CreateAnalyticsDataForApiCall(withoutTimeRestrictions));
        }

        [Fact]
        public void SuccessClearsWhatWasSentOnly()
        {
            Analytics.IncrementOnce(_a, 1);
            AnalyticsTools.CreateAnalyticsDataForApiCall(true);
            Analytics.IncrementOnce(_b, 1); // counted after the sending
            // _a was handed out and is cleared; _b was counted after the hand-out and stays.
            Analytics.AnalyticsSentSucessfully();

            Assert.Equal(_b + "=1", AnalyticsTools.CreateAnalyticsDataForApiCall(true));
        }

        [Fact]
        public void SuccessAfterNothingWasSentClearsNothing()
        {
            G.Store.Set(AnalyticsTools.LastSentKey, DateTime.Now);
            Analytics.IncrementOnce(_a, 1);
            // The send was just now, so nothing is handed out and the success that follows has
            // nothing to clear.
            Assert.Equal("", AnalyticsTools.CreateAnalyticsDataForApiCall(false));
            Analytics.AnalyticsSentSucessfully();

            Assert.Equal(_a + "=1", AnalyticsTools.CreateAnalyticsDataForApiCall(true));
        }
    }
}
