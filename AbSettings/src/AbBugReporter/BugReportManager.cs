using AlbeLix.Enums;
using CalviRa;
using ZenviRio;

namespace AbBugReporter
{
    /// <summary>
    /// Holds what a bug report of the program is made of (G.BugReporter); nothing else of it is used yet.
    /// </summary>
    public class BugReportManager
    {
        private readonly string _appName;
        private readonly float _version;
        private readonly LicenseTypeEnum _licenseType;
        private readonly LanguageInfo _language;
        private readonly SettingsKeeper _settingsKeeper;
        private readonly bool _attachLogFile;
        private readonly bool _silent;

        public BugReportManager(string appName, float version, LicenseTypeEnum licenseType, LanguageInfo language, SettingsKeeper settingsKeeper, bool attachLogFile, bool silent)
        {
            _appName = appName;
            _version = version;
            _licenseType = licenseType;
            _language = language;
            _settingsKeeper = settingsKeeper;
            _attachLogFile = attachLogFile;
            _silent = silent;
        }
    }
}
