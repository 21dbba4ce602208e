/*
 * Tests how AbApiCall.AddDefaultCallParameters fills call.data from G's settings, the user info,
 * the language files, stored keys and the analytics counters, and that the request string carries
 * exactly those pairs. They also test how DefaultApiAnalyticsSavedHandler reacts to an
 * AnalyticsSaved answer: counters are cleared on success, and otherwise a retry is set for an hour
 * later. Each instance takes a copy of the shared user info file before any test writes to it and
 * restores it in Dispose. Each instance also counts under its own fresh key, so counters from
 * other tests don't show up in LogInfos.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using AbApi;
using AbApi.Handlers;
using AbGui.Models;
using AbGui.Tools;
using AbLiteRegistration;
using AbSettings;
using Tests.AbSettings;
using Xunit;

namespace Tests.AbApi
{
    /// <summary>G for a new program name (GTestBase); the vendor's shared userinfo.xml is put back afterwards.</summary>
    public class AbApiCallTests : GTestBase, IDisposable
    {
        /// <summary>
        /// The user info file lies under Local's Obrotia folder and not in this test's program
        /// folder, so writes to it would outlive the test unless they are undone.
        /// </summary>
        static readonly string UserInfoFile = Path.Combine(Local, "Obrotia", UserInfoHelper.UserInfoFileName);
        /// <summary>
        /// Null means no file existed, and Dispose then deletes whatever a test wrote instead of
        /// writing it back.
        /// </summary>
        readonly byte[] _userInfo = File.Exists(UserInfoFile) ? File.ReadAllBytes(UserInfoFile) : null;
        /// <summary>
        /// A fresh key per instance, because Analytics counts a key only once per run; a reused key
        /// would not be counted again.
        /// </summary>
        readonly string _counter = "c" + Guid.NewGuid().ToString("N");

        public AbApiCallTests()
        {
            // Year starts empty so that "year" is absent from the parameters unless a test sets
            // it; the forced-update test expects no year.
            G.S.Year = "";
            G.U.Update(); // the info version of this program's folder, not of an earlier test's
        }

        /// <summary>
        /// Declared with new and IDisposable listed again, so the interface call that xUnit makes
        /// lands here; it must call base.Dispose itself.
        /// </summary>
        public new void Dispose()
        {
            if (_userInfo != null) File.WriteAllBytes(UserInfoFile, _userInfo);
            else File.Delete(UserInfoFile);
            // Year is emptied again because the first test sets it on the shared G.S.
            G.S.Year = "";
            base.Dispose();
        }

        // what GetRequestStringForTesting sends, read back; it must hold the same as data
        static string Sent(AbApiCall call)
        {
            // The query is ApiUrl, "?", then name=value pairs joined by '&'.
            var query = call.GetRequestStringForTesting;
            Assert.StartsWith(call.ApiUrl + "?", query);
            // Each pair splits at its first '=' only, so a value may contain '='; the values are
            // unescaped before comparing, and a duplicate name makes ToDictionary throw.
            var sent = query.Substring(call.ApiUrl.Length + 1).Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            // The sent pairs must equal call.data as a set of name/value pairs; the joined key
            // string returned below lets callers check which names are sent.
            Assert.Equal(call.data.AllKeys.ToDictionary(k => k, k => call.data[k]), sent);
            return string.Join(",", sent.Keys);
        }

        [Fact]
        public void Parameters_FromG_UserInfo_Languages_LastCallAndAnalytics()
        {
            // Year and build are set here so that "year" and "build" appear; the other test leaves
            // them out.
            G.S.Year = "2024"; G.S.HudsonBuildNumber = "77";
            // Two language files, versions 2 and 3, which come back in "langs" as name,version
            // pairs joined by ';'.
            WriteLang("de.lang", "Deutsch [de-DE]", 2);
            WriteLang("de.abcore.lang", "Deutsch [de-DE]", 3);
            SetLanguage(Lang("de"));
            File.WriteAllText(G.GetLocalAppDataPath() + UpdateableInfoProvider.InfoFileName, "<rss updateableInfoVersion=\"7\" />");
            G.U.Update();
            UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(new AbUserInfo { email = "jane@mail.example", abid = "id-1" });
            G.Sk.SetEntry("AbApi.LastAbApiCall", "05/06/2024 10:00:00");
            G.Sk.SetEntry("UpdaterInstallVersion", "1.5");
            // An install date 3 days and 1 hour ago gives installtimespan "3", so only whole days
            // count.
            G.Sk.SetEntry("UpdaterInstallDate", DateTime.Now.AddDays(-3).AddHours(-1));
            Analytics.IncrementOnce(_counter, 1);
            var call = new AbApiCall { Command = "check", ProductKey = "K-1" };

            call.AddDefaultCallParameters();

            Assert.Equal("installtimespan,appname,appversion,licensetype,year,build,affiliate,infoversion,lang,command,productkey,os,bit,more,bcem,guid,langs,lastapicall,LogInfos", Sent(call));
            var d = call.data;
            // affiliate is the app name followed by the license type, e.g. App + "Freeware".
            Assert.Equal(new[] { "3", App, "1.5", "Freeware", "2024", "77", App + "Freeware", "7", "de", "check", "K-1", Environment.OSVersion.ToString(), Environment.Is64BitOperatingSystem ? "64" : "32", "id-1", "de.lang,2;de.abcore.lang,3", "05/06/2024 10:00:00" },
                new[] { "installtimespan", "appname", "appversion", "licensetype", "year", "build", "affiliate", "infoversion", "lang", "command", "productkey", "os", "bit", "guid", "langs", "lastapicall" }.Select(k => d[k]));
            // "more" is the e-mail, AES-encrypted and Base64-encoded; decrypting it with a key
            // from a SHA-256 hash and an IV from an MD5 hash must give the e-mail back exactly.
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
                aes.IV = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("ENCRYPTION_IV_PLACEHOLDER"));
                var more = Convert.FromBase64String(d["more"]);
                Assert.Equal("jane@mail.example", Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(more, 0, more.Length)));
            }
            // "bcem" is a salted BCrypt hash of the e-mail, which differs on each call, so it is
            // checked with Verify rather than by comparing strings.
            Assert.True(BCrypt.Net.BCrypt.Verify("jane@mail.example", d["bcem"]));
            // LogInfos holds one key=count line per counter, separated by '\n'.
            Assert.Contains(_counter + "=1", d["LogInfos"].Split('\n'));
            // After a call that carries analytics, the next analytics time lies
            // AnalyticsSendInterval days from now; the range allows for the minute of test time.
            Assert.InRange(AbApiCall.NextAnalyticsOnCallFineDateTime - DateTime.Now.AddDays(Analytics.AnalyticsSendInterval), TimeSpan.FromMinutes(-1), TimeSpan.Zero);
        }

        [Fact]
        public void Parameters_ForcedUpdate_NoEmail_NothingOptional()
        {
            UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(new AbUserInfo { abid = "id-2" });
            // A send stored just now keeps the counters back, so LogInfos is sent but empty.
            G.Store.Set(AnalyticsTools.LastSentKey, DateTime.Now); // sent just now: no counters yet
            Analytics.IncrementOnce(_counter, 1);
            var call = new AbApiCall { ForceUpdate = true };

            call.AddDefaultCallParameters();

            // With no e-mail there is no "more" or "bcem", and unset command, product key, year,
            // build, language and last call are left out; LogInfos is sent even when empty.
            Assert.Equal("installtimespan,appname,appversion,licensetype,affiliate,os,bit,guid,LogInfos", Sent(call));
            // With ForceUpdate and no install date stored, installtimespan is "100".
            Assert.Equal(new[] { "100", "id-2", "" }, new[] { call.data["installtimespan"], call.data["guid"], call.data["LogInfos"] });
        }

        [Theory]
        [InlineData("success=\"true\"", true)]
        [InlineData("success=\"false\"", false)]
        [InlineData("", false)]
        [InlineData("success=\"yes\"", false)]
        public void AnalyticsSaved_ClearsSentCounters_ElseRetriesInAnHour(string attribute, bool success)
        {
            // A unique text, so the log check below finds this test's line only.
            var text = "t" + Guid.NewGuid().ToString("N");
            AbApiCall.NextAnalyticsOnCallFineDateTime = DateTime.MinValue;
            Analytics.IncrementOnce(_counter, 1);
            // Handing the counter to a call marks it as sent, and only counters marked this way
            // are cleared on success.
            AnalyticsTools.CreateAnalyticsDataForApiCall(true); // handed to the call

            new DefaultApiAnalyticsSavedHandler().HandleAnalyticsSaved(null, XElement.Parse("<AnalyticsSaved " + attribute + ">" + text + "</AnalyticsSaved>"));

            var now = DateTime.Now;
            // Only success="true" counts as success; "false", a missing attribute and "yes" all
            // take the other branch.
            if (success)
            {
                // On success the send time is stored as now, the counters are cleared and no retry
                // is set.
                Assert.InRange(G.Sk.GetValue(AnalyticsTools.LastSentKey, DateTime.MinValue), now.AddMinutes(-1), now);
                Assert.Equal("", AnalyticsTools.CreateAnalyticsDataForApiCall(true));
                Assert.Equal(DateTime.MinValue, AbApiCall.NextAnalyticsOnCallFineDateTime);
            }
            else
            {
                // On failure no send time is stored, the counter is still handed out, the next try
                // is set an hour ahead (59 minutes allows for test time), and the element's text
                // is logged.
                Assert.Equal(DateTime.MinValue, G.Sk.GetValue(AnalyticsTools.LastSentKey, DateTime.MinValue));
                Assert.Equal(_counter + "=1", AnalyticsTools.CreateAnalyticsDataForApiCall(true));
                Assert.InRange(AbApiCall.NextAnalyticsOnCallFineDateTime, now.AddMinutes(59), now.AddHours(1));
                Assert.Contains(G.LogHistory, l => l.Contains(text));
            }
        }
    }
}
