/*
 * Stores each setting as up to three string values in one registry key under HKEY_CURRENT_USER,
 * naming them by the setting key plus a fixed suffix for value, date and category. Only the
 * three-argument Init is supported: it builds the key path and creates the key. Every later call
 * reopens and closes that key itself, so nothing is cached between calls. Writes go straight to
 * the registry. Reads rebuild SettingEntry objects by scanning all value names, grouping them by
 * key and optionally filtering by category. Calls that come through SettingsKeeper are serialized
 * by its lock.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using log4net;
using System.Reflection;

namespace ZenviRio.Managers.Impl
{
    /// <summary>
    /// Registry Implementation of the Manager
    /// </summary>
    internal class RegistryManager : IManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Postfix extension for the date of a registry value
        /// </summary>
        private const string DATE_VALUE_EXTENSION = ".ext.dateValue";

        /// <summary>
        /// Postfix extension for the value of a registry value
        /// </summary>
        private const string TEXT_VALUE_EXTENSION = ".ext.value";

        /// <summary>
        /// Postfix extension for the category of a registry value
        /// </summary>
        private const string CATEGORY_EXTENSION = ".ext.category";

        private string ApplicationName;

        /// <summary>
        /// Set only by the supported Init; every other method opens the registry through this path,
        /// so Init must run first.
        /// </summary>
        private string keyname;

        public bool Init(string appName, SettingsKeeper instance, bool useLocalAppdata = true)
        {
            ApplicationName = appName;            
            // The path is relative to HKEY_CURRENT_USER: a fixed vendor segment under Software,
            // followed by the application name.
            keyname = "Software\\Obrotia\\" + ApplicationName;
            
            // Opening read-only first and creating only when missing lets Init run repeatedly
            // without side effects; the handle is closed at once because later methods reopen the
            // key themselves.
            var key = Registry.CurrentUser.OpenSubKey(keyname);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(keyname);
            }
            if (key != null)
            {
                key.Close();
            }
            
            return true;
        }

        /// <summary>
        /// Not implemented for the registry manager
        /// </summary>
        public bool Init(string appName, string fileName, SettingsKeeper instance, bool useLocalAppdata = true)
        {
            throw new NotImplementedException("Init method for MANAGER_TYPE_INI");
        }

        public bool Init(string appName, string directoryPath)
        {
            throw new NotImplementedException("Init method for MANAGER_TYPE_INI");
        }

        public bool RemoveSettingsFile(string appName)
        {
            // throwOnMissingSubKey is false, so removing an absent key is not an error; other
            // registry exceptions reach the caller, since nothing here catches them.
            Registry.CurrentUser.DeleteSubKeyTree(keyname, false);
            return true;
        }

        public bool CreateNewSettingsFile(string appName, bool overwriteExistingFile)
        {
            if (overwriteExistingFile)
                RemoveSettingsFile(appName);

            // After the optional wipe, this recreates the empty key so the store exists again;
            // without overwrite an existing key and its values are left untouched.
            var key = Registry.CurrentUser.OpenSubKey(keyname);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(keyname);
            }
            if (key != null)
            {
                key.Close();
            }
            return true;
        }

        public bool RemoveEntry(Interfaces.ISettingEntry se)
        {
            throw new NotImplementedException();
        }

        public string GetSettingsFileLocation(bool pathOnly)
        {
            // Returns the HKEY_CURRENT_USER-relative key path whatever pathOnly is.
            return keyname;
        }

        public bool RemoveEntry(SettingEntry se)
        {
            try
            {
                // A null entry counts as already absent, which is success.
                if (se == null)
                {
                    return true; // Not there
                }

                // Opened writable because DeleteValue needs it; if the key is missing there is
                // nothing to delete and the result is still true.
                var key = Registry.CurrentUser.OpenSubKey(keyname, true);
                if (key != null)
                {
                    // throwOnMissingValue is false, so an entry that has only some of its three
                    // values, for example no category, is removed without error.
                    key.DeleteValue(se.Key + TEXT_VALUE_EXTENSION, false);
                    key.DeleteValue(se.Key + DATE_VALUE_EXTENSION, false);
                    key.DeleteValue(se.Key + CATEGORY_EXTENSION, false);
                    key.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Error when removing entry from registry: " + e, e);
            }

            return false;
        }

        public bool SetEntry(SettingEntry se)
        {
            try
            {
                if (se == null)
                {
                    return true; // Not there
                }

                // Remove old entry
                RemoveEntry(se);

                // Clearing the old values first stops a field that is null in se, such as an
                // earlier date, from surviving the rewrite; CreateSubKey covers a key deleted
                // since Init and returns it writable.
                var key = Registry.CurrentUser.OpenSubKey(keyname, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(keyname);
                }

                if (key != null)
                {
                    if (se.Value != null)
                    {
                        key.SetValue(se.Key + TEXT_VALUE_EXTENSION, se.Value);
                    }

                    if (se.DateValue != null)
                    {
                        // Written as the DateTime's current-culture text and read back in
                        // GetAllEntries with DateTime.Parse, which also uses the current culture.
                        key.SetValue(se.Key + DATE_VALUE_EXTENSION, se.DateValue.ToString());
                    }

                    // An empty category is not written, so it reads back as null.
                    if (se.Category != null && se.Category.Length > 0)
                    {
                        key.SetValue(se.Key + CATEGORY_EXTENSION, se.Category);
                    }

                    key.Close();
                }

                // Registry exceptions are caught below, logged, and turned into false.
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Error when removing entry from registry: " + e, e);
            }

            return false;
        }

        public SettingEntry GetEntry(string key, string category)
        {
            // GetAllEntries applies the category filter; with a null category the first entry with
            // the key from any category wins, and the dictionary gives no defined order.
            var list = GetAllEntries(category);
            foreach (var se in list)
            {
                // Keys rebuilt by GetAllEntries are never null; string.Equals compares ordinally
                // and is case-sensitive.
                if (se.Key.Equals(key))
                {
                    return se;
                }
            }

            return null;
        }

        public List<SettingEntry> GetEntriesThatStartWith(string pattern, string category)
        {
            var retVal = new List<SettingEntry>();
            var settings = GetAllEntries(category);
            foreach (var se in settings)
            {
                // A case-sensitive prefix test on the bare key, since GetAllEntries has already
                // stripped the suffixes.
                if (se.Key.StartsWith(pattern))
                {
                    retVal.Add(se);
                }
            }

            return retVal;
        }

        public List<SettingEntry> GetAllEntries(string category)
        {
            var retVal = new List<SettingEntry>();
            var settingsTmp = new Dictionary<string, SettingEntry>();

            // Opened read-only; if the key does not exist, the result is an empty list.
            var regkey = Registry.CurrentUser.OpenSubKey(keyname);
            if (regkey != null)
            {
                var vals = regkey.GetValueNames();

                foreach (var val in vals)
                {
                    if (IsSettingEntry(val))
                    {
                        // Strips the suffix so that all values of one setting land on the same
                        // entry; for example, Width.ext.category is 18 characters, and removing
                        // the 13-character suffix leaves Width.
                        var key = ExtractKey(val);

                        if (!settingsTmp.ContainsKey(key))
                        {
                            var newSe = new SettingEntry();
                            newSe.Key = key;
                            settingsTmp.Add(key, newSe);
                        }

                        var se = settingsTmp[key];

                        // Each value name fills one field, so a setting with only a date or only a
                        // category is still returned, with its other fields left unset.
                        if (val.EndsWith(TEXT_VALUE_EXTENSION))
                        {
                            se.Value = (string)regkey.GetValue(val);
                        }

                        if (val.EndsWith(CATEGORY_EXTENSION))
                        {
                            se.Category = (string)regkey.GetValue(val);
                        }

                        try
                        {
                            if (val.EndsWith(DATE_VALUE_EXTENSION))
                            {
                                // A date that fails to parse is logged and skipped, leaving
                                // DateValue unset while the rest of the entry is kept.
                                se.DateValue = DateTime.Parse((string)regkey.GetValue(val));
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("Error when parsind date value: " + ex, ex);
                        }
                    }
                }
                regkey.Close();
            }

            retVal.AddRange(settingsTmp.Values);

            // A null or empty category returns every entry; otherwise only entries whose category
            // matches exactly are kept.
            if (category != null && category.Length > 0)
            {
                var tmp = new List<SettingEntry>();
                foreach (var se in retVal)
                {
                    if (se.Category != null && se.Category.Equals(category))
                    {
                        tmp.Add(se);
                    }
                }
                retVal = tmp;
            }

            return retVal;
        }

        /// <summary>
        /// Check whether this is a setting entry (Text, Category, Date)
        /// </summary>
        /// <param name="s">the current key</param>
        /// <returns>true, if this is a setting entry</returns>
        private static bool IsSettingEntry(string s)
        {
            if (s == null)
            {
                return false;
            }

            // Value names without one of the three suffixes, such as values written by other code,
            // are ignored by GetAllEntries.
            return s.EndsWith(TEXT_VALUE_EXTENSION) ||
                s.EndsWith(DATE_VALUE_EXTENSION) ||
                s.EndsWith(CATEGORY_EXTENSION);
        }

        /// <summary>
        /// Extracts a setting key from an extended string (Text, Category or Date) entry key
        /// </summary>
        /// <param name="s">the extended string, e.g. settingsKey.ext.value</param>
        /// <returns>the extracted setting, e.g. for settingsKey.ext.value the result will be settingsKey</returns>
        private static string ExtractKey(string s)
        {
            if (s == null)
            {
                return s;
            }

            var retVal = "";

            // No suffix ends with another, so the branch order does not matter; GetAllEntries
            // calls this only after IsSettingEntry passes, so one branch always returns before the
            // empty-string fallback.
            if (s.EndsWith(TEXT_VALUE_EXTENSION))
            {
                return s.Substring(0, s.Length - TEXT_VALUE_EXTENSION.Length);
            }

            if (s.EndsWith(DATE_VALUE_EXTENSION))
            {
                return s.Substring(0, s.Length - DATE_VALUE_EXTENSION.Length);
            }

            if (s.EndsWith(CATEGORY_EXTENSION))
            {
                return s.Substring(0, s.Length - CATEGORY_EXTENSION.Length);
            }

            return retVal;
        }
    }
}
