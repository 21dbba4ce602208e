/*
 * Scans up to four folders for *.lang XML files, deserializes each into a LanguageInfo, and keeps
 * one entry per culture and subculture pair, preferring the highest Version. Files whose name
 * contains the core marker stay out of that list and are merged afterwards into every language
 * with the same culture, so shared texts reach all of them. English is then linked as the backup
 * of every other language, and the current language is guessed from the thread's UI culture.
 * Lookups match culture names case-insensitively against the loaded list, while the static load
 * and write methods round-trip the metadata through reserved Entries keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using log4net;
using ZenviRio;
using System.Threading;
using CalviRa.Consts;

namespace CalviRa
{
    public class CalviRa
    {
        /// <summary>
        /// Case-insensitive file name marker: a .lang file whose name contains it is treated as a
        /// shared core translation and merged into other languages instead of being listed as one.
        /// </summary>
        private const string ABCORE = "AbCore";
        private const string pathSeperator = "\\";
        /// <summary>
        /// Set at the end of init from the UI culture guess; the setter lets callers replace it,
        /// and no other method of this class reads it.
        /// </summary>
        private LanguageInfo currentLanguageInfo;
        /// <summary>
        /// Languages in the order init added them; GetLanguage returns the first fuzzy match in
        /// this order, so load order decides ties.
        /// </summary>
        private List<LanguageInfo> allLanguages = new List<LanguageInfo>();
        /// <summary>
        /// One named logger shared by all instances and the static loaders; the log4net
        /// configuration decides where the Info and Warn messages go.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("CalviRaLogger");

        /// <summary>
        /// Searches only the application base directory and its lang subfolder.
        /// </summary>
        public CalviRa()
        {
            init(null);
        }

        /// <summary>
        /// The constructor for CalviRa where you can specify an additional directory.
        /// </summary>
        /// <param name="additionalDirectory">Any additional Directory to load language files, may be null.</param>
        public CalviRa(string additionalDirectory)
        {
            // The additional folder and its lang subfolder are searched before the base directory
            // ones, so on equal versions a file from the base directory replaces one found here.
            init(additionalDirectory);
        }

        /// <summary>
        /// The currently used language Information object
        /// </summary>
        public LanguageInfo CurrentLanguageInfo
        {
            get
            {
                return currentLanguageInfo;
            }
            set
            {
                currentLanguageInfo = value;
            }
        }

        /// <summary>
        /// All found languages
        /// </summary>
        public List<LanguageInfo> AllLanguages
        {
            get
            {
                return allLanguages;
            }
        }

        /// <summary>
        /// Initialises CalviRa loading some of the Standard Directories
        /// </summary>
        /// <param name="additionalDirectory">Special Directory to load language files from</param>
        /// <returns></returns>
        private bool init(string additionalDirectory)
        {
            // Search order matters, because a later folder's file replaces an earlier one of the
            // same culture and subculture when its Version is equal or higher. With an additional
            // folder dir, the order is dir\, dir\lang, base\lang, then base.
            List<string> checkDirectories = new List<string>();
            if (additionalDirectory != null && additionalDirectory.Length > 0)
            {
                string newAdditionalDirectory = additionalDirectory;
                // Appends a backslash unless the path already ends with either separator, so the
                // lang suffix below forms dir\lang rather than dirlang.
                if (!newAdditionalDirectory.EndsWith("\\") && !newAdditionalDirectory.EndsWith("/"))
                    newAdditionalDirectory = newAdditionalDirectory + "\\";
                checkDirectories.Add(newAdditionalDirectory);
                checkDirectories.Add(newAdditionalDirectory + "lang");

            }

            // Both branches yield the same two paths, base\lang and then base itself; they differ
            // only in whether a backslash must be inserted.
            if (!AppDomain.CurrentDomain.BaseDirectory.EndsWith("\\"))
            {
                checkDirectories.Add(AppDomain.CurrentDomain.BaseDirectory + "\\lang");
                checkDirectories.Add(AppDomain.CurrentDomain.BaseDirectory + "\\");
            }
            else
            {
                checkDirectories.Add(AppDomain.CurrentDomain.BaseDirectory + "lang");
                checkDirectories.Add(AppDomain.CurrentDomain.BaseDirectory);
            }

            //Find all languages under language path
            foreach (string path in checkDirectories)
            {
                log.Info("Checking language directory: " + path);
                // Missing folders are skipped; any other exception while reading a folder is
                // swallowed by the empty catch, and the remaining folders are still searched.
                try
                {
                    if (!Directory.Exists(path))
                        continue;
                    DirectoryInfo di = new DirectoryInfo(path);
                    // Only the folder itself is searched, not its subfolders, which is why the
                    // lang subfolder is listed separately.
                    FileInfo[] fis = di.GetFiles("*.lang");
                    //First remove 
                    List<LanguageInfo> langInfosToRemove = new List<LanguageInfo>();
                    // Replaced entries are collected and removed only after this folder's loop,
                    // because removing from allLanguages while the inner foreach enumerates it
                    // would throw InvalidOperationException.
                    foreach (FileInfo fi in fis)
                    {
                        log.Info("Reading file: " + fi.FullName);
                        // ExtractFileInfo returns null for unreadable files or files lacking a
                        // required metadata key, and those are skipped.
                        LanguageInfo langInfo = ExtractFileInfo(fi);
                        if (langInfo != null && !fi.Name.ToLower().Contains(ABCORE.ToLower()))
                        {
                            // found starts true and turns false only when an already loaded entry
                            // of the same pair has a strictly higher Version. Example: de/DE
                            // version 2 is loaded; a de/DE file with version 3 marks the old one
                            // for removal and is added, one with version 1 is dropped, and one
                            // with version 2 replaces the old, since ties favour the later file.
                            bool found = true;
                            foreach (LanguageInfo checkLangInfo in allLanguages)
                            {
                                // This pair comparison is case-sensitive, unlike GetLanguage, so
                                // files whose names differ only in letter case are kept as
                                // separate languages.
                                if (checkLangInfo.LanguageCultureName.Equals(langInfo.LanguageCultureName) &&
                                    checkLangInfo.LanguageSubcultureName.Equals(langInfo.LanguageSubcultureName))
                                {
                                    if (langInfo.Version >= checkLangInfo.Version)
                                    {
                                        langInfosToRemove.Add(checkLangInfo);
                                    }
                                    else
                                    {
                                        found = false;
                                        break;
                                    }
                                }
                            }
                            if (found)
                            {
                                allLanguages.Add(langInfo);
                                log.Info("Language found: " + langInfo.LanguageName);
                            }
                        }
                    }
                    foreach (LanguageInfo langInfoToRemove in langInfosToRemove)
                    {
                        allLanguages.Remove(langInfoToRemove);
                    }
                }
                catch (Exception)
                {
                }
            }
            
            // A second pass over the same folders runs only after every folder has been scanned,
            // so core files merge into the final newest language entries whatever folder either
            // came from. A folder that does not exist makes GetFiles throw
            // DirectoryNotFoundException, which the empty catch skips.
            foreach (string path in checkDirectories)
            {
                try
                {
                    DirectoryInfo di = new DirectoryInfo(path);
                    FileInfo[] fis = di.GetFiles("*.lang");

                    //Main Program translations
                    foreach (FileInfo fi in fis)
                    {
                        LanguageInfo langInfoAbCore = ExtractFileInfo(fi);
                        // Only core files are handled here, and each is merged into every loaded
                        // language with the same culture name.
                        if (langInfoAbCore != null && fi.Name.ToLower().Contains(ABCORE.ToLower()))
                        {
                            foreach (LanguageInfo linf in allLanguages)
                            {
                                // An exact culture and subculture match lets core texts replace
                                // existing keys; a culture-only match, such as a core de/AT file
                                // for a de/DE language, only fills in keys that are missing.
                                if (linf.LanguageCultureName.Equals(langInfoAbCore.LanguageCultureName) &&
                                    linf.LanguageSubcultureName.Equals(langInfoAbCore.LanguageSubcultureName))
                                {
                                    AddItemsToLanguageInfo(linf, langInfoAbCore, true);
                                }
                                else if (linf.LanguageCultureName.Equals(langInfoAbCore.LanguageCultureName))
                                {                                    
                                    AddItemsToLanguageInfo(linf, langInfoAbCore, false);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

            }

            // English is looked up fuzzily, so en/US, then a neutral en, then any en file
            // qualifies; if none is loaded, every language gets a null backup. The English entry
            // itself is skipped so it does not back itself up.
            LanguageInfo langInfoEnglish = GetStandardLanguage();
            foreach (LanguageInfo linf in allLanguages)
            {
                if (linf != langInfoEnglish)
                    linf.BackupLanguage = langInfoEnglish;
            }

            // Runs last, after merging and backup linking, so the guess sees the final list.
            this.currentLanguageInfo = this.GetBestLanguageAutoGuess();
            return true;
        }

        /// <summary>
        /// Merges one core file into a language. After core version 3 has been merged, any core
        /// file of version 3 or lower for the same language is ignored, whether it matches exactly
        /// or only by culture, so folder order and the first merge decide ties. Missing keys are
        /// added whenever the merge runs; existing keys are replaced only when overwrite is true.
        /// Afterwards the language records which core file and version it took.
        /// </summary>
        private static void AddItemsToLanguageInfo(LanguageInfo linf, LanguageInfo liAbCore, bool overwrite)
        {
            // Only overwrite, if the version of adding is higher then versions of the current AbCore translation
            if (liAbCore.Version <= linf.AbCoreVersion)
                return;
            Dictionary<string, string> entriesAbCore = liAbCore.GetAllEntries();

            foreach (KeyValuePair<string, string> entry in entriesAbCore)
            {
                if (!linf.GetAllEntries().ContainsKey(entry.Key))
                {
                    linf.GetAllEntries().Add(entry.Key, entry.Value);
                }
                else if (overwrite)
                {
                    // Remove followed by Add replaces the value of an existing key.
                    linf.GetAllEntries().Remove(entry.Key);
                    linf.GetAllEntries().Add(entry.Key, entry.Value);
                }
            }
            linf.AbCoreFilePath = liAbCore.FilePath;
            linf.AbCoreFileName = liAbCore.FileName;
            linf.AbCoreVersion = liAbCore.Version;
        }

        /// <summary>
        /// Convenience overload that discards the error message.
        /// </summary>
        private static LanguageInfo ExtractFileInfo(FileInfo info)
        {
            string errorMessage = "";
            return ExtractFileInfo(info, ref errorMessage);
        }

        /// <summary>
        /// Deserializes a .lang file as XML into a LanguageInfo, then fills its properties from
        /// reserved keys in Entries. Any exception, including malformed XML or a missing reserved
        /// key, is logged as a warning, its message is stored in errorMessage and null is returned,
        /// so callers only test for null.
        /// </summary>
        public static LanguageInfo ExtractFileInfo(FileInfo info, ref string errorMessage)
        {
            try
            {
                log.Info("Analyzing File: " + info.Name);
                XmlSerializer serializer = new XmlSerializer(typeof(LanguageInfo));
                LanguageInfo linfo;
                using (StreamReader sr = info.OpenText())
                {
                    linfo = serializer.Deserialize(sr) as LanguageInfo;
                }
                // File name and folder come from where the file was read, so WriteToFile(li)
                // writes it back to the same place.
                linfo.FileName = info.Name;
                linfo.FilePath = info.DirectoryName;
                Dictionary<string, string> entries = linfo.Entries;
                // A file without an Entries section yields null with no message; errorMessage
                // keeps its incoming value.
                if (entries == null)
                    return null;
                linfo.BackupLanguage = null;

                // The date is set to the load time; the Date key written by WriteToFile is not
                // read back.
                linfo.DateOfTranslation = System.DateTime.Now;
                // These five keys are required: the dictionary indexer throws KeyNotFoundException
                // when one is absent, which the outer catch turns into a null result.
                linfo.LanguageCultureName = entries["CalviRa.SpecialInfo.Language.Culture.Name"];
                linfo.LanguageName = entries["CalviRa.SpecialInfo.Language.Name"];
                linfo.LanguageSubcultureName = entries["CalviRa.SpecialInfo.Language.Subculture.Name"];
                linfo.Program = entries["CalviRa.SpecialInfo.Language.Program"];
                linfo.TranslatedForProgramVersion = entries["CalviRa.SpecialInfo.Language.Program.Version"];
                // Version is optional: a missing key or non-numeric text falls back to 1, while
                // the text 7 gives 7.
                try
                {
                    linfo.Version = int.Parse(entries["CalviRa.SpecialInfo.Language.Version"]);
                }
                catch (Exception)
                {
                    linfo.Version = 1;
                }
                // Up to five translator slots are read in order; missing, null or blank values are
                // skipped and the rest are trimmed, so filled slots 1 and 3 give a two-element
                // array.
                List<string> translators = new List<string>();
                string translator = null;
                if (entries.ContainsKey("CalviRa.SpecialInfo.Translator1"))
                {
                    translator = entries["CalviRa.SpecialInfo.Translator1"];

                    if (translator != null && translator.Trim().Length > 0)
                        translators.Add(translator.Trim());
                }
                if (entries.ContainsKey("CalviRa.SpecialInfo.Translator2"))
                {
                    translator = entries["CalviRa.SpecialInfo.Translator2"];
                    if (translator != null && translator.Trim().Length > 0)
                        translators.Add(translator.Trim());
                }
                if (entries.ContainsKey("CalviRa.SpecialInfo.Translator3"))
                {
                    translator = entries["CalviRa.SpecialInfo.Translator3"];
                    if (translator != null && translator.Trim().Length > 0)
                        translators.Add(translator.Trim());
                }
                if (entries.ContainsKey("CalviRa.SpecialInfo.Translator4"))
                {
                    translator = entries["CalviRa.SpecialInfo.Translator4"];
                    if (translator != null && translator.Trim().Length > 0)
                        translators.Add(translator.Trim());
                }
                if (entries.ContainsKey("CalviRa.SpecialInfo.Translator5"))
                {
                    translator = entries["CalviRa.SpecialInfo.Translator5"];
                    if (translator != null && translator.Trim().Length > 0)
                        translators.Add(translator.Trim());
                }

                linfo.Translators = translators.ToArray();
                return linfo;
            }
            catch (Exception e)
            {
                log.Warn("Cannot use language: " + e.Message);
                errorMessage = e.Message;
                return null;
            }
        }


        /// <summary>
        /// Gets the English "language File" from the available Language files or null if it was not found.
        /// </summary>
        /// <returns></returns>
        public LanguageInfo GetStandardLanguage()
        {
            // Fuzzy lookup: en/US exactly, else a neutral en, else the first en in load order;
            // null if no English file was loaded.
            return GetLanguage("en", "us", false);
        }


        /// <summary>
        /// Indicates if some local language could be determined
        /// </summary>
        /// <returns>true if the language  could be clearly determined, meaning that the first two characters of the
        /// culture name and subculture name match a language file.</returns>
        public bool HasLocalLanguage()
        {
            string cultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower();
            string subcultureName = null;
            // If the UI culture name has no dash, for example de, the second index throws and is
            // swallowed, leaving cultureName as de from the first assignment and subcultureName
            // null.
            try
            {
                cultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Split('-')[0].ToLower();
                subcultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Split('-')[1].ToLower();
            }
            catch (Exception)
            {
            }
            try
            {
                // Compares the guessed language with the UI culture case-insensitively. Example:
                // with UI culture de-AT and only de/DE loaded, the guess returns de/DE, the
                // culture matches but the subculture does not, so the result is false. If the
                // guess is null, the NullReferenceException is caught and false is returned.
                LanguageInfo langInfo = GetBestLanguageAutoGuess();

                if (!langInfo.LanguageCultureName.ToLower().Equals((cultureName).ToLower()))
                    return false;
                // A UI culture without a subculture counts as matched only by a language whose
                // subculture is null or empty.
                if (subcultureName == null && langInfo.LanguageSubcultureName == null)
                    return true;
                if (subcultureName==null && langInfo.LanguageSubcultureName.Equals(""))
                    return true;
                if (subcultureName == null)
                    return false;
                if (!langInfo.LanguageSubcultureName.ToLower().Equals((subcultureName.ToLower())))
                    return false;
                return true;
            }
            catch (Exception)
            {
            }
            return false;

        }

        /// <summary>
        /// Tries to guess the language to be used from the current UI culture.
        /// returns English if no match was found.
        /// </summary>
        /// <returns></returns>
        public LanguageInfo GetBestLanguageAutoGuess()
        {
            string cultureName = null;
            string subcultureName = null;            
            // The UI culture name is split at dashes; the first part becomes the culture and the
            // second, if present, the subculture, both lower-cased, and any further parts are
            // ignored.
            try
            {
                string[] strArr = System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Split('-');
                cultureName = strArr[0].ToLower();
                if (strArr.Length > 1)
                    subcultureName = strArr[1].ToLower();
            }
            catch (Exception)
            {
            }
            // Fuzzy lookup, so a de-CH UI culture can still yield a neutral de file or the first
            // de file loaded.
            LanguageInfo linf = GetLanguage(cultureName, subcultureName, false);


            // When nothing matches, English is tried, then the first loaded language; null comes
            // back only when no language was loaded at all.
            if (linf == null)
            {
                linf = GetStandardLanguage();
            }

            if (linf == null && allLanguages != null && allLanguages.Count > 0)
            {
                linf = allLanguages[0];
            }
            return linf;
        }

        /// <summary>
        /// Gets the language selected my the user in the settings file corresponding to settingsKeeper.
        /// Can return null if the language could not be determined (also see HasLocalLanguage())
        /// </summary>
        /// <param name="sk">The settings file which was loaded from on application startup</param>
        /// <returns>The best language determined or null if the language is not determinable</returns>
        public LanguageInfo GetLanguage(SettingsKeeper sk)
        {
            // Returns null when no settings keeper is given or no culture was saved.
            if (sk == null)
                return null;
            LanguageInfo linf = null;


            SettingEntry cultureEntry = sk.GetEntry(Constants.SETTINGS_CALVIRA_CULTUREKEY);
            SettingEntry subcultureEntry = sk.GetEntry(Constants.SETTINGS_CALVIRA_SUBCULTUREKEY);

            if (cultureEntry != null)
            {
                string subculture = null;
                if (subcultureEntry != null)
                    subculture = subcultureEntry.Value;
                // Asks for an exact match, so a saved de/CH returns null when only de/DE exists,
                // unlike the fuzzy UI guess; a saved culture without a subculture still gets the
                // neutral-first culture search.
                linf = GetLanguage(cultureEntry.Value, subculture, true);
            }
            return linf;
        }

        /// <summary>
        /// Saves a user language selection to a settings file given with the settingsKeeper
        /// </summary>
        /// <param name="sk">The settings keeper file</param>
        /// <param name="language">The language to be saved</param>
        public void SaveLanguage(SettingsKeeper sk, LanguageInfo language)
        {
            if (language == null)
                return;
            SaveLanguage(sk, language.LanguageCultureName, language.LanguageSubcultureName);
        }

        /// <summary>
        /// Saves a user language selection to a settings file given with the settingsKeeper
        /// </summary>
        /// <param name="sk">The settings keeper file</param>
        /// <param name="culture">The language's culture name</param>
        /// <param name="subCulture">The language's subculture name</param>
        public void SaveLanguage(SettingsKeeper sk, string culture, string subCulture)
        {
            // Nothing is written without a settings keeper or a culture; a null subculture leaves
            // any previously saved subculture value in place.
            if (sk == null || culture == null)
                return;
            sk.SetEntry(Constants.SETTINGS_CALVIRA_CULTUREKEY, culture);
            if (subCulture != null)
                sk.SetEntry(Constants.SETTINGS_CALVIRA_SUBCULTUREKEY, subCulture);
        }
        
        /// <summary>
        /// Gets a language by culture and subculture, the subculture is now optional but might be null or empty
        /// </summary>
        /// <param name="culture">The language's culture name</param>
        /// <param name="subculture">The language's subculture name</param>
        /// <param name="exactMatchOnly">true if names have to math exactly (case insensitve). 
        /// Set the exactMatchOnly to false for fuzzy matching. First match of fuzzy matching kind is returned.</param>
        /// <returns>the language if it was found or null if it was not found</returns>
        public LanguageInfo GetLanguage(string culture, string subculture, bool exactMatchOnly)
        {
            // A null culture yields the English fallback rather than null.
            if (culture == null)
            {
                /* we have nothing left - get the default...*/
                return GetStandardLanguage();
            }
            // Three passes in order: exact culture and subculture, then a culture match without a
            // subculture, then any culture match in load order. Example: culture de, subculture
            // ch, fuzzy, loaded [de/DE, de/AT]: there is no exact hit and no neutral de, so de/DE
            // is returned as the first de.
            if (subculture != null && !subculture.Equals(""))
            {
                foreach (LanguageInfo langInfo in allLanguages)
                {
                    if (langInfo.LanguageCultureName.ToLower().Equals(culture.ToLower()) &&
                        langInfo.LanguageSubcultureName.ToLower().Equals(subculture.ToLower()))
                    {
                        return langInfo;
                    }
                }
            }

            // With exactMatchOnly and a non-empty subculture, only the exact pass above runs, and
            // a miss returns null.
            if (subculture == null || subculture.Equals("") || !exactMatchOnly)
            {
                /* try to find only the culture */
                foreach (LanguageInfo langInfo in allLanguages)
                {
                    if (langInfo.LanguageCultureName.ToLower().Equals(culture.ToLower()))
                    {
                        /* first try for non subculture kind */
                        if (langInfo.LanguageSubcultureName == null || langInfo.LanguageSubcultureName.Equals(""))
                            return langInfo;
                    }

                }
                foreach (LanguageInfo langInfo in allLanguages)
                {
                    if (langInfo.LanguageCultureName.ToLower().Equals(culture.ToLower()))
                    {
                        return langInfo;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Loads a language file from a File Name
        /// </summary>
        /// <param name="filename">the file name to be loaded</param>
        /// <returns>The extracted language file or null if unsuccessful</returns>
        public static LanguageInfo LoadFromFile(string filename)
        {
            // Discards the error message; null means the file could not be used.
            string errorMessage = "";
            return LoadFromFile(filename, ref errorMessage);
        }

        /// <summary>
        /// Loads a language file from a File Name and a errorMessage is accessible vie ref Parameter
        /// </summary>
        /// <param name="filename">the file name to be loaded</param>
        /// <param name="errorMessage">The errormessage in case this was not successful</param>
        /// <returns>The extracted language file or null if unsuccessful</returns>
        public static LanguageInfo LoadFromFile(string filename, ref string errorMessage)
        {
            // A relative name resolves against the process's current directory.
            FileInfo fileInfo = new FileInfo(filename);
            return ExtractFileInfo(fileInfo, ref errorMessage);
        }

        /// <summary>
        /// Writes the given languageInfo to a file, which will be taken from the LanguageInfo object
        /// </summary>
        /// <param name="li"> the language file to be saved</param>
        /// <returns>true if success, false if unsuccessful</returns>
        public static bool WriteToFile(LanguageInfo li)
        {
            // Joins FilePath and FileName with a backslash unless FilePath already ends in a
            // separator; a null FilePath leaves only the file name, written relative to the
            // current directory.
            string directoryPath = li.FilePath;
            if (directoryPath != null && !directoryPath.EndsWith("\\") && !directoryPath.EndsWith("/"))
                directoryPath = directoryPath + "\\";
            return WriteToFile(li, directoryPath + li.FileName);
        }


        /// <summary>
        /// Writes the given languageInfo to a file with the specified file name
        /// </summary>
        /// <param name="li"> the language file to be saved</param>
        /// <param name="filename">the file name where to save the file to</param>
        /// <returns></returns>
        public static bool WriteToFile(LanguageInfo li, string filename)
        {
            li.FillCultureByName();
            // Only the first five translators are stored; slots beyond the array length keep
            // whatever value Entries already held.
            if (li.Translators.Length > 0)
                li.Entries["CalviRa.SpecialInfo.Translator1"] = li.Translators[0];
            if (li.Translators.Length > 1)
                li.Entries["CalviRa.SpecialInfo.Translator2"] = li.Translators[1];
            if (li.Translators.Length > 2)
                li.Entries["CalviRa.SpecialInfo.Translator3"] = li.Translators[2];
            if (li.Translators.Length > 3)
                li.Entries["CalviRa.SpecialInfo.Translator4"] = li.Translators[3];
            if (li.Translators.Length > 4)
                li.Entries["CalviRa.SpecialInfo.Translator5"] = li.Translators[4];
            // The metadata properties are copied back into the reserved keys so that
            // ExtractFileInfo restores them on the next load; Version is written as a decimal
            // string that int.Parse reads back.
            li.Entries["CalviRa.SpecialInfo.Language.Date"] = li.DateOfTranslation.ToString();
            li.Entries["CalviRa.SpecialInfo.Language.Culture.Name"] = li.LanguageCultureName;
            li.Entries["CalviRa.SpecialInfo.Language.Name"] = li.LanguageName;
            li.Entries["CalviRa.SpecialInfo.Language.Subculture.Name"] = li.LanguageSubcultureName;
            li.Entries["CalviRa.SpecialInfo.Language.Program"] = li.Program;
            li.Entries["CalviRa.SpecialInfo.Language.Program.Version"] = li.TranslatedForProgramVersion;
            li.Entries["CalviRa.SpecialInfo.Language.Version"] = "" + li.Version;

            // An existing file is overwritten. IO and serialization exceptions are not caught here
            // and reach the caller, so true is the only value returned.
            XmlSerializer serializer = new XmlSerializer(typeof(LanguageInfo));
            using (TextWriter writer = new StreamWriter(filename))
            {
                serializer.Serialize(writer, li);
            }
            return true;
        }
    }
}
