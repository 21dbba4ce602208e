/*
 * Keeps application settings as an in-memory list of entries and mirrors it to one file per
 * application, under a per-user folder or a given base folder. An Init overload must run first: it
 * sets the base folder and application name, creates the folder tree, and loads the file if there
 * is one. Lookups read only the in-memory list, while each SetEntry or RemoveEntry rewrites the
 * whole file through SerializationHelper. A failed load is retried once after a pause, and a
 * failed save schedules one background retry.
 */
using AlbeLix.Serialization;
using ZenviRio.Interfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace ZenviRio.Managers.Impl
{
    internal class XmlManager : IManager
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Working copy of all settings. Load, CreateNewSettingsFile and RemoveEntry replace it
        /// with a new list, while SetEntry appends to it in place.
        /// </summary>
        private List<SettingEntry> entries = new List<SettingEntry>();

        private string applicationName;
        private string appDataFolder;

        /// <summary>
        /// Optional base name for the settings file. When it is set, GetFileName uses it plus
        /// ".xml" instead of the application name plus ".settings.xml". Only the fileName overload
        /// of Init assigns it, and the other overloads leave it as it is.
        /// </summary>
        private string _fileName;

        #region IManager methods

        /// <summary>
        /// Picks the local or the roaming per-user folder, then creates the folder tree before Load
        /// so that later saves have a directory to write into. A missing file is not an error, but
        /// an unavailable per-user folder throws from here.
        /// </summary>
        public bool Init(string appName, SettingsKeeper instance, bool useLocalAppdata = true)
        {
            applicationName = appName;

            appDataFolder = useLocalAppdata ? GetLocalAppDataFolder() : GetAppDataFolder();
            InitFolderIfNecessary();

            return Load();
        }
        public bool Init(string appName, string fileName, SettingsKeeper instance, bool useLocalAppdata = true)
        {
            _fileName = fileName;
            applicationName = appName;

            appDataFolder = useLocalAppdata ? GetLocalAppDataFolder() : GetAppDataFolder();
            InitFolderIfNecessary();

            return Load();
        }

        /// <summary>
        /// Uses the given directory as the base instead of a per-user folder. A separator is
        /// appended when the path does not end in a backslash, e.g. "D:\cfg" becomes "D:\cfg\",
        /// because the path helpers join parts by plain concatenation.
        /// </summary>
        public bool Init(string appName, string directoryPath)
        {
            applicationName = appName;

            if (!directoryPath.EndsWith("\\"))
            {
                directoryPath += Path.DirectorySeparatorChar;
            }
            appDataFolder = directoryPath;
            InitFolderIfNecessary();

            return Load();
        }

        /// <summary>
        /// Deletes the current settings file. The result means the file is gone afterwards, so a
        /// file that never existed also gives true. Errors are logged and give false, and the
        /// in-memory list is left untouched.
        /// </summary>
        public bool RemoveSettingsFile(string appName)
        {
            string file = GetFileName();
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                return !File.Exists(file);
            }
            catch (Exception ex)
            {
                logger.Warn("Unable to remove settings file '" + file + "': " + ex,ex);
            }
            return false;
        }

        /// <summary>
        /// Writes no file. With overwrite it empties the in-memory list and deletes the file,
        /// returning the delete result, and the file appears again on the next save. Without
        /// overwrite nothing changes and the result is true.
        /// </summary>
        public bool CreateNewSettingsFile(string appName, bool overwriteExistingFile)
        {
            if (overwriteExistingFile)
            {
                entries = new List<SettingEntry>();
                return RemoveSettingsFile(appName);
            }
            return true;
        }

        /// <summary>
        /// Linear search that returns the first entry whose key matches exactly. A null category
        /// matches entries of any category, including those with none. A null key, or no match,
        /// gives null.
        /// </summary>
        public SettingEntry GetEntry(string key, string category)
        {
            if (key != null) {
                foreach (SettingEntry se in entries)
                {
                    if (se.Key != null) {
                        if (category == null)
                        {
                            if (se.Key.Equals(key))
                            {
                                return se;
                            }
                        }
                        else
                        {
                            if (se.Category != null && se.Category.Equals(category) && se.Key.Equals(key))
                            {
                                return se;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same filtering as GetEntry, but by key prefix and collecting all matches in list order.
        /// A null pattern keeps every keyed entry of the category, and entries with a null key are
        /// always skipped.
        /// </summary>
        public List<SettingEntry> GetEntriesThatStartWith(string pattern, string category)
        {
            List<SettingEntry> list = new List<SettingEntry>();

            foreach (SettingEntry se in entries)
            {
                if (se.Key != null) { 
                    if (category == null)
                    {
                        if (pattern == null || se.Key.StartsWith(pattern)) {
                            list.Add(se);
                        }
                    }
                    else
                    { 
                        if (se.Category != null && se.Category.Equals(category)) {
                            if (pattern == null || se.Key.StartsWith(pattern)) {
                                list.Add(se);
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// With a null category the internal list itself is returned rather than a copy. Otherwise
        /// the result is a new list filtered by exact category.
        /// </summary>
        public List<SettingEntry> GetAllEntries(string category)
        {
            if (category == null) {
                return entries;
            }
            List<SettingEntry> list = new List<SettingEntry>();
            foreach (SettingEntry se in entries) { 
                if (se.Category != null && se.Category.Equals(category)) {
                    list.Add(se);
                }
            }
            return list;
        }

        /// <summary>
        /// Replaces or adds. Any entry equal to se is dropped first, then se is appended and the
        /// list is saved. Equality looks at the key, or at the id when both keys are null, and
        /// ignores the category, so setting key "a" in category "x" replaces an "a" stored under
        /// "y". The file is written twice: once inside RemoveEntry and once here.
        /// </summary>
        public bool SetEntry(SettingEntry se)
        {
            RemoveEntry(se);
            entries.Add(se);
            return Save();
        }

        /// <summary>
        /// Rebuilds the list without every entry equal to se, so duplicates go too, then saves.
        /// Returns true only if something was removed and the save succeeded. The list stays
        /// replaced even when the save fails.
        /// </summary>
        public bool RemoveEntry(SettingEntry se)
        {
            bool entryRemoved = false;
            List<SettingEntry> list = new List<SettingEntry>();
            foreach (SettingEntry e in entries) {
                if (!e.Equals(se)) {
                   list.Add(e);
                }
                if (e.Equals(se))
                {
                    entryRemoved = true;
                }
            }
            entries = list;
            if (Save())
            {
                return entryRemoved;
            }
            return false;
        }

        /// <summary>
        /// Casts to SettingEntry, so any other ISettingEntry implementation throws
        /// InvalidCastException here.
        /// </summary>
        public bool RemoveEntry(ISettingEntry se)
        {
            return RemoveEntry((SettingEntry)se);
        }

        /// <summary>
        /// pathOnly gives the application folder with a trailing backslash; otherwise the result is
        /// the full file path.
        /// </summary>
        public string GetSettingsFileLocation(bool pathOnly)
        {
            if (pathOnly)
            {
                return GetFolderName();
            }
            return GetFileName();
        }

        #endregion IManager methods


        #region private Methods

        /// <summary>
        /// Replaces the list with the file's contents when the file exists, passing the runtime
        /// type List&lt;SettingEntry&gt; as the target type. A missing file keeps the current list
        /// and returns true. A failed read is retried once after one second, and false is returned
        /// only if both reads fail.
        /// </summary>
        private bool Load()
        {
            string file = GetFileName();
            if (File.Exists(file))
            {
                try
                {
                    entries = (List<SettingEntry>)SerializationHelper.Deserialize(entries.GetType(), file);
                }
                catch (Exception e)
                {
                    logger.Error("Error when reading setting values for " + applicationName + ": " + e,e);
                    System.Threading.Thread.Sleep(1000);
                    try
                    {
                        entries = (List<SettingEntry>)SerializationHelper.Deserialize(entries.GetType(), file);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Error when reading setting values for " + applicationName + " for another time: " + ex,ex);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Serializes the whole list to the file and returns the helper's result. If that throws,
        /// false is returned at once and a thread-pool item retries after two seconds, writing
        /// whatever the list holds by then. If the retry also fails, that is only logged.
        /// </summary>
        private bool Save()
        {
            try
            {
                return SerializationHelper.Serialize(entries, GetFileName());
            }
            catch (Exception ex)
            {
                // queue to save it later
                System.Threading.ThreadPool.QueueUserWorkItem(delegate (object state)
                {
                    System.Threading.Thread.Sleep(2000);
                    try
                    {
                        SerializationHelper.Serialize(entries, GetFileName());
                    }
                    catch (Exception)
                    {
                        logger.Error("Error when saving setting values (tried once more): " + ex,ex);
                    }
                });
                return false;
            }
        }

        /// <summary>
        /// Per-user local folder, with a trailing backslash added when missing because
        /// GetFolderName and InitFolderIfNecessary concatenate onto it. A null or empty folder
        /// throws, and Init does not catch it.
        /// </summary>
        private static string GetLocalAppDataFolder()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (folder == null)
            {
                throw new Exception("Cannot find locaclappdata settings folder.");
            }
            if (string.IsNullOrEmpty(folder))
            {
                throw new Exception("Cannot find settings folder.");
            }
            if (!folder.EndsWith("\\"))
            {
                folder += "\\";
            }
            return folder;
        }

        /// <summary>
        /// Roaming counterpart of GetLocalAppDataFolder, with the same checks and the same trailing
        /// backslash.
        /// </summary>
        private static string GetAppDataFolder()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (folder == null)
            {
                throw new Exception("Cannot find appdata settings folder.");
            }
            if (string.IsNullOrEmpty(folder))
            {
                throw new Exception("Cannot find settings folder.");
            }
            if (!folder.EndsWith("\\"))
            {
                folder += "\\";
            }
            return folder;
        }

        /// <summary>
        /// Example: with base "D:\data\" and application "Tool", the result without a file name is
        /// "D:\data\" plus the fixed subfolder plus "\Tool\Tool.settings.xml". With file name
        /// "cfg", it ends in "\Tool\cfg.xml".
        /// </summary>
        private string GetFileName()
        {
            if (string.IsNullOrEmpty(_fileName))
            {
                return GetFolderName() + applicationName + ".settings.xml";
            }
            return GetFolderName() + _fileName + ".xml";
        }

        private string GetFolderName()
        {
            return appDataFolder + "Obrotia\\" + applicationName + "\\";
        }

        /// <summary>
        /// Creates the fixed subfolder and then the application folder under the base, matching the
        /// layout GetFolderName builds. Existing folders are left alone, and the method returns
        /// true or throws.
        /// </summary>
        private bool InitFolderIfNecessary()
        {
            string folder = appDataFolder;
            folder += "Obrotia";
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            folder = folder + "\\" + applicationName;
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return true;
        }

        #endregion
    }
}
