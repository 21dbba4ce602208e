/*
 * Builds an AppInformation from a settings property collection by copying the default value of
 * every string-typed setting. Each such setting goes to the AppInformation property of the same
 * name if one exists, and otherwise into its KeyValues dictionary. It is also written to the
 * matching property on the shared Settings.Default instance.
 */
using System;
using System.Configuration;

namespace AbSettings.Factories
{
    /// <summary>
    /// The AppInformationFactory used to unify the rather complicated process of 
    /// initializing AppInformation and AbSettings.Properties.Settings
    /// </summary>
    public class AppInformationFactory
    {
        /// <summary>
        /// Initializes the settings.
        /// </summary>
        /// <returns>AlbeLix.Application.AppInformation.</returns>
        public static AlbeLix.Application.AppInformation InitializeSettings(AlbeLix.Enums.LicenseTypeEnum LicenseType, SettingsPropertyCollection baseValues)
        {
            var appInformation = new AlbeLix.Application.AppInformation();

            foreach (SettingsProperty sprop in baseValues)
            {

                // Settings of any other type are passed over, so they reach neither AppInformation
                // nor Settings.Default.
                if (sprop.PropertyType == typeof(String))
                {
                    Type type = typeof(AlbeLix.Application.AppInformation);
                    // The match is by exact property name through reflection; a setting named
                    // Version, for example, lands in AppInformation.Version.
                    if (type.GetProperty(sprop.Name) != null)
                    {
                        System.Reflection.PropertyInfo prop = type.GetProperty(sprop.Name);

                        string value = (string)sprop.DefaultValue;
                        prop.SetValue(appInformation, value, null);
                    }
                    else if (!appInformation.KeyValues.ContainsKey(sprop.Name))
                    { // is this setting currently not in AppInformation ?  then add it to the keyValues
                        // Only the first setting with a given name is kept, so a later duplicate
                        // cannot make Dictionary.Add throw.
                        appInformation.KeyValues.Add(sprop.Name, sprop.DefaultValue as string);
                    }

                    Type settingsType = typeof(AbSettings.Properties.Settings);
                    // This check does not depend on the branch above, so one setting can feed both
                    // AppInformation and Settings.Default.
                    if (settingsType.GetProperty(sprop.Name) != null)
                    {
                        System.Reflection.PropertyInfo prop = typeof(AbSettings.Properties.Settings).GetProperty(sprop.Name);

                        string value = (string)sprop.DefaultValue;
                        prop.SetValue(AbSettings.Properties.Settings.Default, value, null);
                    }
                }
            }

   
            return appInformation;
        }

    }

}
