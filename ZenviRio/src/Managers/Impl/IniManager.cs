/*
 * Keeps an application's settings as an in-memory list of SettingEntry objects and writes the
 * whole list to one XML file through SerializationHelper. An Init overload must run first. It
 * fixes the folder, creates it if needed and loads any existing file. Every change (SetEntry,
 * RemoveEntry) rewrites the entire file through Save, which retries when an exception occurs.
 * Reads only scan the in-memory list. The class takes no lock itself; SettingsKeeper wraps each
 * instance call in its own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using AlbeLix.Serialization;
using System.Reflection;

namespace ZenviRio.Managers.Impl
{
    /// <summary>
    /// INI file manager
    /// </summary>
    internal class IniManager : IManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Keeps the settings in the application's folder of the (local) application data, as the XmlManager does
        /// </summary>
        public bool Init(string appName, SettingsKeeper instance, bool useLocalAppdata = true)
        {
            // Chooses the local or roaming application-data folder; the settings then live in that
            // folder under COMPANY_NAME and appName, and the instance argument is not used.
            var folder = Environment.GetFolderPath(useLocalAppdata ? Environment.SpecialFolder.LocalApplicationData : Environment.SpecialFolder.ApplicationData);
            return Init(appName, Path.Combine(folder, SettingsKeeper.COMPANY_NAME, appName));
        }

        /// <summary>
        /// Not implemented for MANAGER_TYPE_INI
        /// </summary>
        public bool Init(string appName, string fileName, SettingsKeeper instance, bool useLocalAppdata = true)
        {
            throw new NotImplementedException("Not implemented for IniManager");
        }

        public bool Init(string appName, string directoryPath)
        {
            ApplicationName = appName;
            // Must be set before GetFileName is used, because Load, Save and RemoveSettingsFile
            // all build the path from this folder and ApplicationName.
            _appDataFolder = directoryPath;
            
            // Create save location
            if (!Directory.Exists(_appDataFolder))
            {
                Directory.CreateDirectory(_appDataFolder);
            }

            // A missing file is not an error, so a new folder yields true with an empty list.
            return Load();
        }

        public bool RemoveSettingsFile(string appName)
        {
            var fileName = GetFileName();

            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                // Success is judged by checking that the file is really gone, so a file that never
                // existed also yields true.
                return !File.Exists(fileName);
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to remove settings file '" + fileName + "': " + ex, ex);
            }

            return false;
        }

        public bool CreateNewSettingsFile(string appName, bool overwriteExistingFile)
        {
            if (overwriteExistingFile)
            {
                // The in-memory list is cleared before the delete, so later reads see no entries
                // even though the file is only removed, not rewritten; with overwriteExistingFile
                // false nothing changes.
                _entries = new List<SettingEntry>();
                return RemoveSettingsFile(appName);
            }
            return true;
        }

        /// <summary>
        /// The working copy of all settings; Load and RemoveEntry replace it with a new list, so a
        /// reference held across those calls goes stale.
        /// </summary>
        List<SettingEntry> _entries = new List<SettingEntry>();

        public SettingEntry GetEntry(string key, string category)
        {
            // A null key never matches; a null category matches the first entry with that key in
            // any category, in list order.
            if (key == null)
            {
                return null;
            }

            foreach (SettingEntry se in _entries)
            {
                if (se.Key != null)
                {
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

            return null;
        }

        public List<SettingEntry> GetEntriesThatStartWith(string pattern, string category)
        {
            var retVal = new List<SettingEntry>();

            foreach (SettingEntry se in _entries)
            {
                if (se.Key != null)
                {
                    if (category == null)
                    {
                        // A null pattern selects every entry that has a key; otherwise this is a
                        // case-sensitive prefix test on the key.
                        if (pattern == null || se.Key.StartsWith(pattern))
                        {
                            retVal.Add(se);
                        }
                    }
                    else
                    {
                        if (se.Category != null && se.Category.Equals(category))
                        {
                            if (pattern == null || se.Key.StartsWith(pattern))
                            {
                                retVal.Add(se);
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        public List<SettingEntry> GetAllEntries(string category)
        {
            if (category == null)
            {
                // Returns the internal list itself, not a copy, so changes made by the caller
                // alter the stored settings and reach the file on the next Save.
                return _entries;
            }

            var retVal = new List<SettingEntry>();

            foreach (SettingEntry se in _entries)
            {
                if (se.Category != null && se.Category.Equals(category))
                {
                    retVal.Add(se);
                }
            }

            return retVal;
        }

        public bool SetEntry(SettingEntry se)
        {
            // Removing first leaves at most one entry equal to se; RemoveEntry already saves once
            // without it, and the Save below writes the file again with it.
            RemoveEntry(se);
            _entries.Add(se);
            return Save();
        }

        public bool RemoveEntry(SettingEntry se)
        {
            var retVal = false;

            var remaining = new List<SettingEntry>();

            // Builds a new list of the entries that are not equal to se under SettingEntry.Equals,
            // and records whether any were dropped.
            foreach (SettingEntry entry in _entries)
            {
                if (!entry.Equals(se))
                {
                    remaining.Add(entry);
                }
                if (entry.Equals(se))
                {
                    retVal = true;
                }
            }

            _entries = remaining;

            // Returns true only when something was removed and the file was written; a missing
            // entry still triggers a save but returns false.
            if (Save())
            {
                return retVal;
            }

            return false;
        }

        public bool RemoveEntry(Interfaces.ISettingEntry se)
        {
            throw new NotImplementedException();
        }

        public string GetSettingsFileLocation(bool pathOnly)
        {
            if (pathOnly)
            {
                return GetFolderName();
            }

            return GetFileName();
        }

        private bool Load()
        {
            var fileName = GetFileName();
            if (File.Exists(fileName))
            {
                try
                {
                    // On success the loaded list replaces the current one entirely; on failure the
                    // previous list is kept and Init reports false.
                    _entries = (List<SettingEntry>)SerializationHelper.Deserialize(_entries.GetType(), fileName);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error when reading setting values for " + ApplicationName + ": " + ex, ex);
                    return false;
                }
            }

            return true;
        }

        private bool Save()
        {
            Exception exceptionOccured = null;

            // Up to four attempts with a one-second sleep after each exception, so a file that
            // stays locked blocks the caller for about four seconds before false is returned.
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    // The first attempt that does not throw ends the loop and returns whatever
                    // Serialize reports, false included.
                    return SerializationHelper.Serialize(_entries, GetFileName());
                }
                catch (Exception ex)
                {
                    exceptionOccured = ex;
                    System.Threading.Thread.Sleep(1000);
                }
            }

            Logger.Error("Error when saving setting values: " + exceptionOccured, exceptionOccured);
            return false;
        }

        private string GetFileName()
        {
            // For example, appName Editor gives Editor.settings.xml inside the folder passed to
            // Init.
            return Path.Combine(GetFolderName(), ApplicationName + ".settings.xml");
        }

        private string _appDataFolder;

        private string GetFolderName()
        {
            return _appDataFolder;
        }

        private string ApplicationName;
    }
}
