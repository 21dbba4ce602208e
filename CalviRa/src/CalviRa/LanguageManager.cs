/*
 * Holds one process-wide translation context. InitializeLanguageManager builds an CalviRa over
 * the base directory, picks the language saved in the settings or else guesses one from the UI
 * culture and saves it, and Instance then serves lookups. Instance is null until
 * InitializeLanguageManager has run, and calling it again replaces the shared object.
 */
using System.Collections.Generic;
using ZenviRio;

namespace CalviRa
{
    /// <summary>
    /// A singleton class to handle language translation within the application and related projects.
    /// Encapsulates translation handling.
    /// </summary>
    public class LanguageManager
    {
        private CalviRa aft;
        private LanguageInfo language;

        /// <summary>
        /// Initializes the language manager with the settingsKeeper holding the application settings
        /// </summary>
        /// <param name="settingsKeeper">Initializes the language manager</param>
        public static void InitializeLanguageManager(SettingsKeeper settingsKeeper)
        {
            languageManager = new LanguageManager(settingsKeeper);
        }
        private static LanguageManager languageManager = null;
        private string currentLanguageName = "";
        /// <summary>
        /// A saved language also sets the calling thread's UI culture from that language. A guessed
        /// language was derived from the UI culture, which is left unchanged, and it is saved so
        /// the next start finds it. With no language loaded at all, SaveLanguage ignores the null
        /// and CurrentLanguageName stays empty.
        /// </summary>
        private LanguageManager(SettingsKeeper settingsKeeper)
        {
            aft = new CalviRa();
            language = aft.GetLanguage(settingsKeeper);
            if (language == null)
            {
                language = aft.GetBestLanguageAutoGuess();
                aft.SaveLanguage(settingsKeeper, language);
            }
            else
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(language.LanguageCultureString);
            }
            if (language != null)
            {
                currentLanguageName = language.LanguageName;
            }
        }

        /// <summary>
        /// The static Instance access 
        /// </summary>
        public static LanguageManager Instance
        {
            get
            {
                return languageManager;
            }
        }

        /// <summary>
        /// CalviRa instance
        /// </summary>
        public CalviRa Aft
        {
            get
            {
                return aft;
            }
        }

        /// <summary>
        /// Currently used language
        /// </summary>
        public LanguageInfo Language
        {
            get
            {
                return (language);
            }
        }

        /// <summary>
        /// Supported Languages
        /// </summary>
        /// <returns></returns>
        public List<LanguageInfo> GetSupportedLanguages()
        {
            // Returns a copy, so callers may change the list without altering the loaded
            // languages.
            List<LanguageInfo> languages = new List<LanguageInfo>();
            languages.AddRange(aft.AllLanguages);
            return languages;
        }

        /// <summary>
        /// Name of the currently used language
        /// </summary>
        public string CurrentLanguageName
        {
            get { return currentLanguageName; }
            set { currentLanguageName = value; }
        }

        /// <summary>
        /// Gets a text from CalviRa
        /// </summary>
        /// <param name="key">Key to show</param>
        /// <param name="defaultValue">Default value in case of not text</param>
        /// <returns></returns>
        public string GetTranslation(string key, string defaultValue)
        {
            // A missing language and null or empty entries all give defaultValue, so an empty
            // translation never replaces the default.
            if (language == null) return defaultValue;
            string val = language.GetEntry(key);
            if (string.IsNullOrEmpty(val)) return defaultValue;
            return val;
        }

        /// <summary>
        /// Gets a text, or an empty string if no text was found
        /// </summary>
        /// <param name="key">The key to be found</param>
        /// <returns></returns>
        public string GetTranslation(string key)
        {
            // Untranslated keys give an empty string.
            return GetTranslation(key,"");
        }    
    }
}
