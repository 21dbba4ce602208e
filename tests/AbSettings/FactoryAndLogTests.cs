/*
 * Tests DefaultBugReportFactory, which builds a BugReport from an AppInformation or from G and the
 * user info with a capped log. It also tests AppInformationFactory.InitializeSettings, the log4net
 * set-up made by the first G.log, and Log.ChangeLogFileName.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using AbLiteRegistration;
using AbSettings;
using AbSettings.Factories;
using AlbeLix.Application;
using AlbeLix.BugReports;
using AlbeLix.Enums;
using CalviRa;
using Xunit;

namespace Tests.AbSettings
{
    public class FactoryAndLogTests : GTestBase
    {
        static string[] Fields(BugReport r)
        {
            var a = r.AppInfo;
            return new[] { r.Sender.EmailAddress, r.Sender.InstallationId, a.Name, a.Affiliate, a.LicenseType, a.Language, a.VersionNumber, a.BuildId, a.BuildNumber };
        }

        [Fact]
        public void CreateBugReport_FromAppInformation()
        {
            var info = new AppInformation { Name = "N", Affiliate = "A", Version = "2.0", BuildId = "b", BuildNumber = "9" };
            // The license type appears by its enum name "FULL", and the language string is passed
            // through as given.
            var r = DefaultBugReportFactory.CreateBugReport(new InvalidOperationException("boom"), info, LicenseTypeEnum.FULL, "u@x.y", "id", "de-DE", "log");
            Assert.Equal(new[] { "u@x.y", "id", "N", "A", "FULL", "de-DE", "2.0", "b", "9" }, Fields(r));
            Assert.Equal("log", r.AppInfo.Log);
            Assert.Equal("boom", r.ExceptionInfo.Message);
            Assert.NotNull(r.ClientOs.Edition);
        }

        [Fact]
        public void CreateBugReport_FromGAndUserInfo_LogCapped()
        {
            var file = Path.Combine(Local, "Obrotia", UserInfoHelper.UserInfoFileName);
            // The shared user info file is saved here and put back in finally, since this test
            // overwrites it.
            var saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(new AbUserInfo { email = "u@x.y", abid = "id7" });
                G.S.HudsonBuildID = "b7"; G.S.HudsonBuildNumber = "12"; G.LicenseType = LicenseTypeEnum.FULL;
                // Culture "de" and subculture "DE" are joined as "de-DE".
                SetLanguage(new LanguageInfo { LanguageCultureName = "de", LanguageSubcultureName = "DE" });
                // With no log history, Logs gives an empty string.
                Assert.Equal("", DefaultBugReportFactory.Logs());
                for (int i = 0; i < 5; i++) G.LogHistory.Enqueue("line " + i);
                // Only the first three of the five queued lines are kept.
                DefaultBugReportFactory.MaxNumberOfLogLines = 3;
                var r = DefaultBugReportFactory.CreateBugReport(new Exception("boom"));
                Assert.Equal(new[] { "u@x.y", "id7", App, App + "FULL", "FULL", "de-DE", "1.5", "b7", "12" }, Fields(r));
                Assert.Equal("Last LogItems: |line 0|line 1|line 2|", r.AppInfo.Log.Replace(Environment.NewLine, "|"));
                Assert.NotNull(r.ClientOs.Edition);
            }
            finally
            {
                // The cap is static, so it is set back to 50 for the other tests.
                DefaultBugReportFactory.MaxNumberOfLogLines = 50;
                if (saved != null) File.WriteAllBytes(file, saved); else File.Delete(file);
            }
        }

        static SettingsProperty Setting(string name, object value)
        {
            // The default value serves as the setting's value and also fixes its type.
            return new SettingsProperty(name) { PropertyType = value.GetType(), DefaultValue = value };
        }

        [Fact]
        public void InitializeSettings_SetsKnown_KeepsOthers()
        {
            var settings = new SettingsPropertyCollection();
            foreach (var s in new[] { Setting("Name", "Prog"), Setting("Version", "3.1"), Setting("AppName", App + "X"), Setting("HudsonBuildID", "b9"), Setting("Custom", "c"), Setting("Count", 3) })
                settings.Add(s);
            // Name and Version go to the AppInformation, while AppName and HudsonBuildID are also
            // set on G.S.
            var info = AppInformationFactory.InitializeSettings(LicenseTypeEnum.FULL, settings);
            Assert.Equal(new[] { "Prog", "3.1", App + "X", "b9" }, new[] { info.Name, info.Version, G.S.AppName, G.S.HudsonBuildID });
            // KeyValues keeps AppName, Custom and HudsonBuildID but not Name or Version; the int
            // setting Count is not among its keys either.
            Assert.Equal(new[] { "AppName", "Custom", "HudsonBuildID" }, info.KeyValues.Keys.OrderBy(k => k));
            Assert.Equal("c", info.KeyValues["Custom"]);
        }

        [Fact]
        public void FirstLog_ConfiguresLog4Net_ChangeLogFileName()
        {
            G.log("first line");
            // The first G.log configures log4net, writing to logs/tests.log under the app
            // directory.
            Assert.Equal(N(Path.Combine(G.GetAppDirectory(), "logs", "tests.log")), N(LogFile()));
            Assert.Contains("first line", File.ReadAllText(LogFile()));
            var moved = Path.Combine(G.GetLocalAppDataPath(), "moved.log");
            // An unknown appender name gives false; the rolling file appender is moved, and later
            // lines go to the new file.
            Assert.False(Log.ChangeLogFileName("OtherAppender", moved));
            Assert.True(Log.ChangeLogFileName("RollingFileAppender", moved));
            G.log("moved line");
            Assert.Contains("moved line", File.ReadAllText(moved));
        }
    }
}
