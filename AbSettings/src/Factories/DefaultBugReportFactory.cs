/*
 * Assembles BugReport objects that bundle an exception with sender, application and
 * operating-system details. One overload takes every value from its caller. The other reads them
 * from the static G class, the user info helper, and a text digest of G's log history built by
 * Logs. Both overloads gather OS data and wrap the exception the same way before constructing the
 * report.
 */
using System;
using System.Globalization;
using System.Management;
using System.Text;
using AlbeLix.BugReports;
using AlbeLix.Enums;
using AbSettings.Properties;
using AbSettings.Tools;
using log4net;

namespace AbSettings.Factories
{
    /// <summary>
    /// The BugReportFactory generates a BugReport that is used to create a new Ticket with all available necessary information in the Bug Tracker
    /// </summary>
    public class DefaultBugReportFactory
    {
        /// <summary>
        /// The max number of log lines
        /// </summary>
        public static int MaxNumberOfLogLines = 50;

        /// <summary>
        /// Creates a bug report.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="appInformation">The app information.</param>
        /// <param name="license">The license.</param>
        /// <param name="userEmail">The user email.</param>
        /// <param name="userGuid">The user unique identifier.</param>
        /// <param name="currentLanguageCulutreString">The current language culutre string.</param>
        /// <param name="logString">The log string.</param>
        /// <returns>BugReport.</returns>
        public static BugReport CreateBugReport(Exception ex, AlbeLix.Application.AppInformation appInformation, LicenseTypeEnum license, string userEmail, string userGuid, string currentLanguageCulutreString, string logString)
        {

            var sender = new Sender(userEmail, userGuid);

            // The license enum is stored as its member name, and the log text is whatever the
            // caller passes, so this overload never reads G's log history.
            var appInfo = new AppInfo
            {
                Affiliate = appInformation.Affiliate,
                Name = appInformation.Name,
                LicenseType = license.ToString(),
                Language = currentLanguageCulutreString,
                VersionNumber = appInformation.Version,
                BuildId = appInformation.BuildId,
                BuildNumber = appInformation.BuildNumber,
                Log = logString
            };

            var os = AlbeLix.Windows.OSVersionInfo.GetClientOsData();
            var exInfo = new ExceptionInfo(ex);

            return new BugReport(exInfo, sender, appInfo, os);

        }

        /// <summary>
        /// Takes the reporter identity and all app details from global state, so reading G.Language
        /// here may trigger its lazy setup through Sk.
        /// </summary>
        public static BugReport CreateBugReport(Exception ex)
        {
            // The sender is built from the email and id fields of the user info this helper
            // returns.
            var userInfo = AbLiteRegistration.UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile();

            var sender = new Sender(userInfo.email, userInfo.abid);

            // VersionNumber is the parsed VersionFloat printed with the invariant culture, so a
            // setting of "2.50" is reported as "2.5".
            var appInfo = new AppInfo
            {
                Affiliate = G.Affiliate,
                Name = G.S.AppName,
                LicenseType = G.LicenseType.ToString(),
                Language = G.Language.LanguageCultureString,
                VersionNumber = G.VersionFloat.ToString(CultureInfo.InvariantCulture),
                BuildId = G.S.HudsonBuildID,
                BuildNumber = G.S.HudsonBuildNumber,
                Log = Logs()
            };

            var os = AlbeLix.Windows.OSVersionInfo.GetClientOsData();
            var exInfo = new ExceptionInfo(ex);

            return new BugReport(exInfo, sender, appInfo, os);

        }

        /// <summary>
        /// Turns G.LogHistory into a header line followed by up to MaxNumberOfLogLines entries in
        /// queue order, oldest first. It returns an empty string, without the header, when there is
        /// no history.
        /// </summary>
        public static string Logs()
        {
            var sb = new StringBuilder();

            if (G.LogHistory != null && G.LogHistory.Count > 0)
            {
                // Any exception during enumeration is swallowed, so the report still gets the
                // lines appended before it.
                try
                {
                    int logLineCounter = 0;
                    sb.AppendLine("Last LogItems: ");
                    foreach (string logLine in G.LogHistory)
                    {
                        // With the default of 50, which matches the cap G keeps on the queue,
                        // normally every entry is copied; a smaller value keeps only the oldest
                        // ones.
                        if (logLineCounter >= AbSettings.Factories.DefaultBugReportFactory.MaxNumberOfLogLines)
                            break;
                        sb.AppendLine(logLine);
                        logLineCounter++;
                    }

                }
                catch (Exception)
                {


                }
            }

            return sb.ToString();

        }

    }
}
