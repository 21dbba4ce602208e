/*
 * Tests how bug reports are assembled and what the test helpers report. BugReport.ToString joins
 * four blocks (the exception chain, the sender, the application and the OS), and ExceptionInfo
 * instances built from the same exception are equal. The system version lookups are checked
 * against what the runtime reports. UnitTestHelperBase's checks are run against an update XML
 * served by a local HTTP server and against the problems.txt file it writes in the current
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using AlbeLix.BugReports;
using AlbeLix.Tests;
using AlbeLix.Windows;
using Tests.Helpers;
using Xunit;
using WindowsVersionInfo = AlbeLix.WindowsVersionInfo;

namespace Tests.AlbeLix
{
    public class BugReportTests
    {
        private static string Lines(params string[] lines)
        {
            // Adds a trailing newline, so nesting gives a blank line after each block:
            // Lines(Lines("a"), "b") is "a", "", "b", each ended by a newline.
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        [Fact]
        public void BugReport_text_joins_exception_sender_app_and_os()
        {
            Exception thrown;
            // Throwing fills the outer stack trace and source; the inner exception is never
            // thrown, so its Source and StackTrace are empty.
            try { throw new InvalidOperationException("outer", new ArgumentException("inner")); }
            catch (Exception e) { thrown = e; }
            var exception = new ExceptionInfo(thrown);
            var app = new AppInfo { Name = "App", VersionNumber = "1.5", Language = "de", LicenseType = "Lite", Affiliate = "af", BuildId = "b1", BuildNumber = "7" };
            var os = new ClientOS { Family = "F", Edition = "E", Version = "10.0", Details = "D", Architecture = 64, Revision = 3, Language = "de-DE", ServicePack = 1, NetVersions = { "v2.0", "v4" } };
            string text = new BugReport(exception, new Sender("a@b.de", "guid"), app, os).ToString();

            Assert.Equal(Lines(
                Lines("Type:System.InvalidOperationException", "Message:outer", "Source:Tests", "StackTrace:" + thrown.StackTrace,
                    Lines("Type:System.ArgumentException", "Message:inner", "Source:", "StackTrace:")),
                Lines("a@b.de", "guid"),
                Lines("Application:App", "VersionNumber:1.5", "Language:de", "LicenseType:Lite", "Affiliate:af", "BuildId:b1", "BuildNumber:7"),
                Lines("Family:F", "Edition:E", "Version:10.0", "Details:D", "Architecture:64", "Revision:3", "Language:de-DE", "ServicePack:1", "NetVersions:v2.0, v4")), text);
            Assert.Equal(exception, new ExceptionInfo(thrown));
            // The set holds one item only if both instances are equal and hash alike.
            Assert.Single(new HashSet<ExceptionInfo> { exception, new ExceptionInfo(thrown) });
        }

        [Fact]
        public void Sender_without_email_address_turns_into_text()
        {
            // A null address becomes an empty first line.
            Assert.Equal(Lines("", "guid"), new Sender(null, "guid").ToString());
        }

        // Mono has no WMI: both fall back to an unknown version; the bitness comes from the native stand-in.
        [Fact]
        public void WindowsVersionInfo_and_GetClientOsData_describe_the_running_system()
        {
            Assert.Equal(new object[] { "unknownVersion", "Unknown Windows-Version", "", Environment.Is64BitOperatingSystem },
                new object[] { WindowsVersionInfo.Version.ToString(), WindowsVersionInfo.VersionString, WindowsVersionInfo.MajorMinorVersion, WindowsVersionInfo.is64bit() });
            ClientOS os = OSVersionInfo.GetClientOsData();
            // Edition repeats Details, the architecture is 64 or 32 from the runtime, and the
            // language is the installed UI culture.
            Assert.Equal(new object[] { "unknownVersion", "Unknown Windows-Version", "Unknown Windows-Version", Environment.OSVersion.Version.ToString(), Environment.Is64BitOperatingSystem ? 64 : 32, CultureInfo.InstalledUICulture.Name },
                new object[] { os.Family, os.Details, os.Edition, os.Version, os.Architecture, os.Language });
        }

        [Theory]
        [InlineData(null, "No UpdateInfo.xml found")]
        [InlineData("<?xml version=\"1.0\"?><UpdateInfo/>", "No tag 'LatestApplicationVersion' found")]
        [InlineData("<?xml version=\"1.0\"?><UpdateInfo><LatestApplicationVersion>1.4</LatestApplicationVersion></UpdateInfo>", "UpdateInfo.xml Version wrong")]
        [InlineData("<?xml version=\"1.0\"?><UpdateInfo><LatestApplicationVersion>one</LatestApplicationVersion></UpdateInfo>", "Exception while reading UpdateInfo.xml")]
        [InlineData("<?xml version=\"1.0\"?><UpdateInfo><LatestApplicationVersion>1.50</LatestApplicationVersion></UpdateInfo>", null)]
        public void ReportUpdateXmlProblems_names_the_fault_of_the_update_file(string xml, string problem)
        {
            // A null case answers 404; otherwise every request gets the XML.
            using (var server = new LocalHttpServer(r => xml == null ? HttpAnswer.Text("", 404) : HttpAnswer.Text(xml)))
            {
                var problems = new Dictionary<string, string>();
                // Against 1.5, "1.4" is wrong, "one" fails to parse, and "1.50" equals 1.5
                // numerically, so it adds no problem.
                UnitTestHelperBase.ReportUpdateXmlProblems(ref problems, 1.5f, server.Url + "UpdateInfo.xml");
                Assert.Equal(problem == null ? new string[0] : new[] { problem }, problems.Keys);
            }
        }

        [Fact]
        public void ReportPadProblems_writes_problems_txt_and_prints_the_summary()
        {
            string previousDirectory = Directory.GetCurrentDirectory();
            TextWriter previousOut = Console.Out;
            var output = new StringWriter();
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                // problems.txt is written to the current directory, so the test moves into a new
                // temp folder; the finally block restores the directory and the console.
                Directory.SetCurrentDirectory(folder);
                Console.SetOut(output);
                // No problems writes no file and prints the green line.
                UnitTestHelperBase.ReportPadProblems("1.5", "2024", new Dictionary<string, string>());
                Assert.False(File.Exists("problems.txt"));
                UnitTestHelperBase.ReportPadProblems("1.5", "2024", new Dictionary<string, string> { { "A", "hint a" }, { "B", "hint b" } });
                string description = Lines("Description:", "A: hint a", "B: hint b");
                Assert.Equal(description, File.ReadAllText(Path.Combine(folder, "problems.txt")));
                Assert.Contains("color:green;'>No problems V1.5 - 2024</span>###", output.ToString());
                // The keys follow each other, each ended by ';', and the link path is joined with
                // a backslash.
                Assert.Contains("color:red;'><a href='" + Directory.GetCurrentDirectory() + "\\problems.txt'>Problems</a><br />V1.5 (2024) A;B;</span>###", output.ToString());
                Assert.Contains(description, output.ToString());
            }
            finally
            {
                Console.SetOut(previousOut);
                Directory.SetCurrentDirectory(previousDirectory);
                Directory.Delete(folder, true);
            }
        }
    }
}
