/*
 * View model for the settings window. It wraps every language from AbSettings.G.GetLanguages in a
 * LanguageViewModel and exposes the selected language, the automatic-update switch and the version
 * text for binding. Each construction stores the new object in the static Instance, which
 * AutomaticUpdatesEnabledStatic reads, so an instance must exist before that property is used, and
 * a later construction replaces it.
 */
using System;
using System.Collections.Generic;
using CalviRa;

namespace ValraRo.ViewModel
{
    public class SettingsViewModel : AbSettings.ViewModelBase
    {
        public static SettingsViewModel Instance;
        private List<LanguageViewModel> _languages;

        public SettingsViewModel()
        {
            Instance = this;
            this._languages = new List<LanguageViewModel>();
            foreach (LanguageInfo lang in AbSettings.G.GetLanguages())
            {
                _languages.Add(new LanguageViewModel(lang));
            }
        }

        public List<LanguageViewModel> Languages { get { return _languages; } }

        /// <summary>
        /// Selected is not stored but found by comparing LanguageId with AbSettings.G.Language. It
        /// returns null when no wrapped language matches, and it follows changes to
        /// AbSettings.G.Language made elsewhere.
        /// </summary>
        public LanguageViewModel Selected
        {
            get
            {
                foreach (LanguageViewModel lan in _languages)
                {
                    if (lan.LanguageInfo.LanguageId == AbSettings.G.Language.LanguageId)
                    {
                        return lan;
                    }
                }
                return null;
            }

            set
            {
                AbSettings.G.Language = value.LanguageInfo;
                this.InvokePropertyChanged("Selected");
            }
        }

        public bool AutomaticUpdatesEnabled
        {
            get
            {
                return AbSettings.G.Sk.GetValue("AutomaticUpdatesEnabled", true);
            }
            set
            {
                // The entry is written before the change notice is raised, so bindings that
                // re-read the value get the new one.
                AbSettings.G.Sk.SetEntry("AutomaticUpdatesEnabled", value);
                this.InvokePropertyChanged("AutomaticUpdatesEnabled");
            }
        }

        public static bool AutomaticUpdatesEnabledStatic
        {
            get { return Instance.AutomaticUpdatesEnabled; }
        }

        public string Version
        {
            get { return string.Format("{0} ({1})", AbSettings.G.S.Year, AbSettings.G.S.AppVersion); }
        }

        public static string VersionInfo
        {
            get
            {
                // With a non-empty revision the parts are joined by commas: AppVersion 2.1, build
                // 15, revision 300 and ID x give "Version 2.1,15,300,x". Otherwise only AppVersion
                // is returned.
                if (!String.IsNullOrEmpty(C.S.HudsonSVNRevision))
                {
                    return string.Format("Version {0},{1},{2},{3}", C.S.AppVersion, C.S.HudsonBuildNumber, C.S.HudsonSVNRevision, C.S.HudsonBuildID);
                }
                else return C.S.AppVersion;
            }
        }
    }
}
