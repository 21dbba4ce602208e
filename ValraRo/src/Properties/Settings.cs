/*
 * The program's own settings, plain .NET application settings with their values as defaults. At
 * the start AppInformationFactory.InitializeSettings pushes them into AbSettings, so G.S holds the
 * program's name, version and title; C.S reads them here.
 */
using System.Configuration;

namespace ValraRo.Properties
{
    /// <summary>
    /// Every property reads and writes its value through the base class's indexer, keyed by the
    /// property's own name, and casts the stored object back to string.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so its indexer can be used from several threads;
        /// Default returns this same wrapped instance on every read.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// A user-scoped setting can be changed at run time and kept per user through the base
        /// class's Save; until then, the attribute's text is its value.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("ValraRo")]
        public string AppName
        {
            // The key must equal the property's name: with any other text, the indexer throws
            // SettingsPropertyNotFoundException.
            get { return (string)this["AppName"]; }
            set { this["AppName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1.0")]
        public string AppVersion
        {
            get { return (string)this["AppVersion"]; }
            set { this["AppVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("ValraRo")]
        public string ApplicationTitle
        {
            get { return (string)this["ApplicationTitle"]; }
            set { this["ApplicationTitle"] = value; }
        }

        /// <summary>
        /// Year is stored and returned as text, so a caller that needs a number has to parse it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("2015")]
        public string Year
        {
            get { return (string)this["Year"]; }
            set { this["Year"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string HudsonBuildID
        {
            get { return (string)this["HudsonBuildID"]; }
            set { this["HudsonBuildID"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string HudsonBuildNumber
        {
            get { return (string)this["HudsonBuildNumber"]; }
            set { this["HudsonBuildNumber"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string HudsonSVNRevision
        {
            get { return (string)this["HudsonSVNRevision"]; }
            set { this["HudsonSVNRevision"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OverrideAffiliate
        {
            get { return (string)this["OverrideAffiliate"]; }
            set { this["OverrideAffiliate"] = value; }
        }
    }
}
