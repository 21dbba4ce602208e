/*
 * Storage backend contract for settings. An Init overload must run first to fix the application
 * name and location; after that, entries are read, set or removed one at a time, optionally
 * filtered by category. The settings file can also be deleted, recreated or located.
 */
using ZenviRio.Interfaces;
using System.Collections.Generic;

namespace ZenviRio.Managers
{
    internal interface IManager
    {
        bool Init(string appName, SettingsKeeper instance, bool useLocalAppdata = true);
        bool Init(string appName, string fileName, SettingsKeeper instance, bool useLocalAppdata = true);

        bool Init(string appName, string directoryPath);

        bool RemoveSettingsFile(string appName);

        bool CreateNewSettingsFile(string appName, bool overwriteExistingFile);

        SettingEntry GetEntry(string key, string category);

        List<SettingEntry> GetEntriesThatStartWith(string pattern, string category);

        List<SettingEntry> GetAllEntries(string category);

        bool SetEntry(SettingEntry se);

        bool RemoveEntry(SettingEntry se);

        bool RemoveEntry(ISettingEntry se);

        string GetSettingsFileLocation(bool pathOnly);
    }
}
