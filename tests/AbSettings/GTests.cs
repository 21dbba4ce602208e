/*
 * Tests the static class G: where it keeps settings, language files and the log (the user's
 * folders, or the program's folder in portable mode), which events it raises when its settings
 * keeper is rebuilt after a version or license change, and how it derives the install dates,
 * affiliate, version text, language and log history. GTestBase gives every test a new random
 * program name and clears G's private statics and event handlers through reflection before and
 * after the test. Its Dispose then deletes every folder the test could have filled and restores
 * the thread's cultures. Because all tests share G's static state, the "G" collection keeps them
 * from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AbSettings;
using AlbeLix.Enums;
using CalviRa;
using log4net;
using log4net.Appender;
using Xunit;

namespace Tests.AbSettings
{
    /// <summary>Each test gets G for a new program name; its files and G's state go afterwards.</summary>
    [Collection("G")]
    public abstract class GTestBase : IDisposable
    {
        /// <summary>
        /// G's caches and the fields behind its events are private and static, so reflection needs
        /// both flags to find them.
        /// </summary>
        const BindingFlags Priv = BindingFlags.NonPublic | BindingFlags.Static;
        protected static readonly string Local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Eight hex digits of a new GUID, so each test reads and writes only its own folders.
        /// </summary>
        protected readonly string App = "AbTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Captured when the test is built, because several tests and the Language setter change
        /// both cultures and Dispose must put them back.
        /// </summary>
        readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture, _uiCulture = Thread.CurrentThread.CurrentUICulture;

        protected GTestBase()
        {
            // Clears whatever an earlier test left in G before the name is set. Version 1.5 and
            // Freeware are the baseline that later tests compare against, as in "version 1.5>1.6"
            // and the log line checked at the end.
            ResetG();
            G.S.AppName = App; G.S.AppVersion = "1.5"; G.LicenseType = LicenseTypeEnum.Freeware;
            // With no override, Affiliate falls back to the program name plus the license, and
            // empty build fields keep VersionInfo to the bare version.
            G.S.OverrideAffiliate = G.S.HudsonSVNRevision = G.S.HudsonBuildID = G.S.HudsonBuildNumber = "";
        }

        protected static void ResetG()
        {
            // Setting Sk to null makes the next read of G.Sk build a new keeper, which the tests
            // use to simulate a restart.
            G.Sk = null; G.s_bugReporter = null; G.LogHistory.Clear();
            foreach (var f in new[] { "s_language", "s_calviRa", "_affiliate" }) typeof(G).GetField(f, Priv).SetValue(null, null);
            // Each field-like event of G is backed by a private static field of the same name, and
            // nulling it drops every handler a test added.
            foreach (var e in typeof(G).GetEvents()) typeof(G).GetField(e.Name, Priv).SetValue(null, null);
        }

        /// <summary>
        /// Writes the cached language directly rather than through G.Language, so none of the
        /// setter's work runs.
        /// </summary>
        protected static void SetLanguage(LanguageInfo li) { typeof(G).GetField("s_language", Priv).SetValue(null, li); }

        protected static LanguageInfo Lang(string culture, params string[] keyValues)
        {
            var li = new LanguageInfo { LanguageName = culture, LanguageCultureName = culture, FileName = culture + ".lang" };
            // Reads the rest arguments as key/value pairs. Lang("de", "A", "x", "B", "y") gives
            // A=x and B=y, a repeated key keeps its last value, and an odd count throws at the
            // last key.
            for (int i = 0; i < keyValues.Length; i += 2) li.Entries[keyValues[i]] = keyValues[i + 1];
            return li;
        }

        // into G.GetLocalAppDataPath(), where G looks for languages
        protected static string WriteLang(string file, string name, int version, params string[] keyValues)
        {
            // The culture is null here, so the file's culture comes only from the name set below;
            // "P" and "2.0" are the values ExtractLanguageFileInfo is expected to return.
            var li = Lang(null, keyValues);
            li.LanguageName = name; li.Version = version; li.Program = "P"; li.TranslatedForProgramVersion = "2.0";
            // A new program name has no folder yet, so it is created before the file is written.
            Directory.CreateDirectory(G.GetLocalAppDataPath());
            var path = Path.Combine(G.GetLocalAppDataPath(), file);
            global::CalviRa.CalviRa.WriteToFile(li, path);
            return path;
        }

        /// <summary>
        /// The presence of this file beside the program switches G to portable paths, as the
        /// portable tests show.
        /// </summary>
        protected static string PortableFlag { get { return Path.Combine(G.GetAppDirectory(), "abportable.txt"); } }

        /// <summary>
        /// Turns "a\b\" into "a/b" and "a//b" into "a/b" so paths from different getters compare
        /// equal; a single Replace pass still leaves "a///b" as "a//b".
        /// </summary>
        protected static string N(string p) { return p.Replace('\\', '/').Replace("//", "/").TrimEnd('/'); }

        protected static string LogFile()
        {
            // Single throws unless exactly one file appender has this name, so the test fails if
            // log4net was not set up by a G.log call.
            return LogManager.GetRepository().GetAppenders().OfType<FileAppender>().Single(a => a.Name == "RollingFileAppender").File;
        }

        public void Dispose()
        {
            // Restores the name first, since a test may clear it and the path getters below throw
            // on an empty name.
            G.S.AppName = App;
            // Dropping Log's cached logger together with log4net's configuration keeps the next
            // test from writing into this test's log file.
            typeof(Log).GetField("_logger", Priv).SetValue(null, null);
            LogManager.ResetConfiguration();
            // These getters are read while the portable flag may still exist, giving the
            // program-folder paths; the same getters are read again after the flag is deleted to
            // get the user-folder paths, so both sets are removed.
            var paths = new List<string> { G.GetLocalAppDataPath(), G.GetAppDataPath(), Path.Combine(Local, "Obrotia", App) };
            File.Delete(PortableFlag);
            File.Delete(Path.Combine(G.GetAppDirectory(), App + ".settings.xml"));
            paths.Add(G.GetLocalAppDataPath()); paths.Add(G.GetAppDataPath());
            // Most tests create only some of these folders, hence the existence check; deletion is
            // recursive.
            foreach (var d in paths) if (Directory.Exists(d)) Directory.Delete(d, true);
            ResetG();
            Thread.CurrentThread.CurrentCulture = _culture; Thread.CurrentThread.CurrentUICulture = _uiCulture;
        }
    }

    public class GTests : GTestBase
    {
        /// <summary>
        /// Throws InvalidCastException if an event passes any other args type; otherwise it gives
        /// e.g. "1.5&gt;1.6".
        /// </summary>
        static string Change(EventArgs e) { var c = (G.StringChangeEventArgs)e; return c.Before + ">" + c.After; }

        [Fact]
        public void Sk_KeepsSettings_AndTellsOfNewVersionOrLicense()
        {
            G.Sk.SetEntry("k", "v");
            Assert.True(File.Exists(Path.Combine(Local, "Obrotia", App, App + ".settings.xml")));
            Assert.Equal("v", G.Store.Get("k", ""));
            var seen = new List<string>();
            G.OnNewerVersionNumberInstalledWhenInitializing += (s, e) => seen.Add("version " + Change(e));
            G.OnDifferentLicenseTypeInstalledWhenInitializing += (s, e) => seen.Add("license " + Change(e));
            var langFile = G.GetLocalAppDataLangPath() + "old.lang";
            Directory.CreateDirectory(G.GetLocalAppDataLangPath());
            File.WriteAllText(langFile, "");
            // Rebuilding with the same version and license must raise neither event.
            G.Sk = null;
            Assert.NotNull(G.Sk);
            Assert.Empty(seen);
            // After both change, the rebuilt keeper raises version first, then license, and still
            // holds "v", so settings survive an upgrade.
            G.Sk = null; G.S.AppVersion = "1.6"; G.LicenseType = LicenseTypeEnum.Lite;
            Assert.Equal("v", G.Sk.GetValue("k", ""));
            Assert.Equal(new[] { "version 1.5>1.6", "license Freeware>Lite" }, seen);
            Assert.False(File.Exists(langFile)); // a new version drops the downloaded language files
        }

        [Fact]
        public void Portable_KeepsAllInTheProgramsFolder()
        {
            var dir = G.GetAppDirectory();
            // The flag is written before the first G.Sk read, so the keeper is created in portable
            // mode.
            File.WriteAllText(PortableFlag, "");
            G.Sk.SetEntry("k", "v");
            Assert.True(File.Exists(Path.Combine(dir, App + ".settings.xml")));
            Assert.Equal(N(Path.Combine(dir, "AbSettings")), N(G.GetLocalAppDataPath()));
            Assert.Equal(N(Path.Combine(dir, "AppData")), N(G.GetAppDataPath()));
            Assert.Equal(N(Path.Combine(dir, "AppData", "logfile.log")), N(G.GetLogFilePath()));
            // Logging sets up log4net, and its file appender must then point at the portable log
            // path.
            G.log("portable");
            Assert.Equal(N(G.GetLogFilePath()), N(LogFile()));
        }

        [Fact]
        public void Portable_NewVersionDropsTheDownloadedLangFiles()
        {
            File.WriteAllText(PortableFlag, "");
            Assert.NotNull(G.Sk);
            var langFile = G.GetLocalAppDataLangPath() + "old.lang";
            Directory.CreateDirectory(G.GetLocalAppDataLangPath());
            File.WriteAllText(langFile, "");
            G.Sk = null; G.S.AppVersion = "1.6";
            Assert.NotNull(G.Sk);
            Assert.False(File.Exists(langFile));
        }

        [Fact]
        public void Paths_InTheUsersFolders_NeedAnAppName()
        {
            // The vendor folder is read back from the path rather than written out, so only the
            // Local/vendor/App layout is checked.
            var vendor = Path.GetFileName(Path.GetDirectoryName(N(G.GetLocalAppDataPath())));
            var roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            Assert.Equal(N(Path.Combine(Local, vendor, App)), N(G.GetLocalAppDataPath()));
            Assert.Equal(N(Path.Combine(Local, vendor, App, "lang")), N(G.GetLocalAppDataLangPath()));
            Assert.Equal(N(Path.Combine(roaming, vendor, App)), N(G.GetAppDataPath()));
            Assert.Equal(N(Path.Combine(roaming, vendor, App, "logfile.log")), N(G.GetLogFilePath()));
            G.S.AppName = "";
            // Assert.Throws needs the exact type, so the getters must throw a plain Exception.
            Assert.Throws<Exception>(() => G.GetLocalAppDataPath());
            Assert.Throws<Exception>(() => G.GetAppDataPath());
        }

        [Fact]
        public void InstallDatesAndAutoUpdates_AreKept()
        {
            var first = G.FirstInstallDateTime;
            G.Sk = null;
            var kept = G.FirstInstallDateTime;
            // Compared within one second rather than exactly; kept is the reloaded value, which is
            // compared exactly at the end.
            Assert.True((first - kept).Duration() < TimeSpan.FromSeconds(1));
            var versionDate = G.GetVersionInstallDate();
            Assert.True(G.AutomaticUpdatesEnabled);
            G.AutomaticUpdatesEnabled = false;
            G.Sk = null;
            Assert.Equal(versionDate, G.GetVersionInstallDate());
            Assert.False(G.AutomaticUpdatesEnabled);
            // Sleeping ensures the new version's install date is strictly later, even with a
            // coarse clock.
            Thread.Sleep(20);
            G.S.AppVersion = "1.6";
            Assert.True(G.GetVersionInstallDate() > versionDate); // a new version has its own date
            Assert.Equal(kept, G.FirstInstallDateTime);
        }

        [Theory]
        [InlineData("Partner", LicenseTypeEnum.FULL, "Partner")]
        [InlineData("", LicenseTypeEnum.Lite, "{app}")]
        [InlineData("", LicenseTypeEnum.PayWhatYouWant, "{app}")]
        [InlineData("", LicenseTypeEnum.FULL, "{app}FULL")]
        public void Affiliate(string overrideAffiliate, LicenseTypeEnum license, string expected)
        {
            G.S.OverrideAffiliate = overrideAffiliate; G.LicenseType = license;
            // The override wins; Lite and PayWhatYouWant give the bare program name, and FULL
            // gives the name followed by "FULL".
            Assert.Equal(expected.Replace("{app}", App), G.Affiliate);
        }

        [Theory]
        [InlineData("1.5", "", "1.5", 1.5f)]
        [InlineData("2.25", "345", "Version 2.25,12,345,b7", 2.25f)]
        [InlineData("", "", "", 0f)]
        public void VersionInfoAndVersionFloat(string version, string revision, string info, float number)
        {
            G.S.AppVersion = version; G.S.HudsonSVNRevision = revision; G.S.HudsonBuildNumber = "12"; G.S.HudsonBuildID = "b7";
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"); // the version has a dot whatever the culture
            // An empty revision gives the bare version; otherwise "Version " + version, build
            // number, revision and build ID, comma-separated, e.g. "Version 2.25,12,345,b7". An
            // empty version gives "" and 0.
            Assert.Equal(info, G.VersionInfo);
            Assert.Equal(number, G.VersionFloat);
        }

        [Fact]
        public void Language_IsTheSavedElseTheGuess()
        {
            WriteLang("en.lang", "English [en-US]", 1);
            WriteLang("de.lang", "Deutsch [de-DE]", 1);
            // With a German UI culture and no saved choice, the guess is the German file.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
            Assert.Equal(new[] { "Deutsch [de-DE]", "English [en-US]" }, G.GetLanguages().Select(l => l.LanguageName).OrderBy(n => n));
            Assert.Equal("Deutsch [de-DE]", G.Language.LanguageName);
            G.Sk.SetEntry("Language", "English [en-US]");
            // Clears the cache and the keeper, so the saved "Language" entry is read back from
            // disk and wins over the guess.
            ResetG();
            Assert.Equal("English [en-US]", G.Language.LanguageName);
        }

        [Fact]
        public void SettingLanguage_SavesRaisesAndSetsCultures()
        {
            SetLanguage(Lang("en"));
            object raised = null;
            G.CurrentLanguageChanged += (s, e) => raised = s;
            var german = Lang("de");
            G.Language = german;
            // The sender of CurrentLanguageChanged is the new LanguageInfo, and its LanguageName
            // "de" is saved and becomes both cultures.
            Assert.Same(german, raised);
            Assert.Equal("de", G.Sk.GetValue("Language", ""));
            Assert.Equal("de", Thread.CurrentThread.CurrentCulture.Name);
            Assert.Equal("de", Thread.CurrentThread.CurrentUICulture.Name);
            raised = null;
            // A new instance with the same file name counts as the same language, so equality here
            // is not by reference.
            G.Language = Lang("de"); // the same file: no change
            Assert.Null(raised);
        }

        [Fact]
        public void Log_KeepsTheLast50Lines()
        {
            for (int i = 0; i < 60; i++) G.log("line " + i);
            Assert.Equal(50, G.LogHistory.Count);
            Assert.EndsWith("line 10", G.LogHistory.First());
            Assert.EndsWith("line 59", G.LogHistory.Last());
        }

        [Fact]
        public void AddSystemInfosToLogHistory()
        {
            G.AddSystemInfosToLogHistory();
            var lines = G.LogHistory.ToArray();
            Assert.Equal(4, lines.Length);
            // The affiliate is the program name plus "Freeware", from the baseline license.
            Assert.Contains(" App: " + App + " Version: 1.5 LicenseType: Freeware Affiliate: " + App + "Freeware ", lines[1]);
            Assert.StartsWith("OS: ", lines[3]);
        }
    }
}
