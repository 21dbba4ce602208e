/*
 * The application settings that G.S reads. They start empty; a program pushes its own values in
 * through AppInformationFactory.InitializeSettings.
 */
using System.Configuration;

namespace AbSettings.Properties
{
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so that reads and writes of its values from several
        /// threads are serialized. Being static readonly, the wrapper is made once, and Default
        /// hands out only that one.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Every property here follows one pattern. The indexer key must equal the property's name,
        /// because ApplicationSettingsBase looks the setting up by that name and throws for a name
        /// it does not know. The empty default makes an unset value read back as an empty string
        /// rather than null.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AppName
        {
            get { return (string)this["AppName"]; }
            set { this["AppName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AppVersion
        {
            get { return (string)this["AppVersion"]; }
            set { this["AppVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ApplicationTitle
        {
            get { return (string)this["ApplicationTitle"]; }
            set { this["ApplicationTitle"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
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

        /// <summary>
        /// UserScopedSetting lets Save store a value per user. Nothing in this class calls Save, so
        /// values pushed in stay in memory unless another caller saves them.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OverrideAffiliate
        {
            get { return (string)this["OverrideAffiliate"]; }
            set { this["OverrideAffiliate"] = value; }
        }
    }
}
