using AlbeLix.Tools.Application;
using ZenviRio.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ZenviRio
{
	/// <summary>
	/// Easy to use settings keeper for Obrotia applications, which keeps settings either in the Windows Registry or a local xml settings file.
	/// <p>
	/// It encapsulates the registry files in HKEY_CURRENT_USER\Software\Obrotia\&lt;Appname&gt;.
	/// <p>
	/// Alternatively, it encapsulates the settings file &lt;Appname&gt;.settings.xml in a given directory.
	/// </summary>
	public class SettingsKeeper : Interfaces.IKeyValueStore<SettingEntry>
	{
		public const string COMPANY_NAME = "Obrotia";

		public string AppName
		{
			get { return _appName;}
		}

		private readonly string _appName = COMPANY_NAME;

		private readonly object _syncLock = new object();
		private readonly IManager _manager;

		/// <summary>
		/// Initialized a local settings keeper for applications that want
		/// to save their settings to the windows registry or a local settings file
		/// </summary>
		/// <param name="type">the manager type, e.g. registry</param>
		/// <param name="appName">your application name, e.g. "InternetStarter"</param>
		/// <param name="useLocalAppdata">whether the user dedicated application data folder is used, enabled by default</param>
		public SettingsKeeper(Managers.ManagerType type, string appName, bool useLocalAppdata = true)
		{
			lock (_syncLock)
			{
				_manager = ManagerFactory.CreateManager(type, appName);
				_appName = appName;
				_manager.Init(_appName, this, useLocalAppdata);
			}
		}

		/// <summary>
		/// Initialized a local settings keeper for applications that want
		/// to save their settings to the windows registry or a local settings file
		/// </summary>
		/// <param name="type">the manager type, e.g. registry</param>
		/// <param name="fileName">storage file name (used with ManagerType.MANAGER_TYPE_LOCAL_FILE only)</param>
		/// <param name="appName">your application name, e.g. "InternetStarter"</param>
		/// <param name="useLocalAppdata">whether the user dedicated application data folder is used, enabled by default</param>
		public SettingsKeeper(Managers.ManagerType type, string fileName, string appName, bool useLocalAppdata = true)
		{
			lock (_syncLock)
			{
				_manager = ManagerFactory.CreateManager(type, appName);
				_appName = appName;
				_manager.Init(_appName, fileName, this, useLocalAppdata);
			}
		}
		
		/// <summary>
		/// Initialized the settings keeper for applications that want
		/// to save their settings to a local settings/ini file in the specified location.
		/// </summary>
		/// <param name="appName">your application name, e.g. "InternetStarter"</param>
		/// <param name="directoryPath">Directory path</param>
		public SettingsKeeper(string appName, string directoryPath)
		{
			lock (_syncLock)
			{
				_manager = ManagerFactory.CreateManager(Managers.ManagerType.MANAGER_TYPE_INI, appName);
				_appName = appName;
				_manager.Init(_appName, directoryPath);
			}
		}
		public SettingsKeeper(Managers.ManagerType type, string appName, string directoryPath)
		{
			lock (_syncLock)
			{
				_manager = ManagerFactory.CreateManager(type, appName);
				_appName = appName;
				_manager.Init(_appName, directoryPath);
			}
		}

		/// <summary>
		/// Retrieves the settings location either as path or as directory/registry key
		/// </summary>
		public string GetSettingLocation(bool pathOnly)
		{
			string result;

			lock (_syncLock)
			{
				result = _manager.GetSettingsFileLocation(pathOnly);
			}

			return result;
		}

		/// <summary>
		/// Sets the value of a setting entry
		/// </summary>
		/// <param name="key">the setting key, can not be null</param>
		/// <param name="value">the new value of the setting, can be null</param>
		/// <returns>true, if the key could be set</returns>
		public bool SetEntry(string key, string value)
		{
			return SetEntry(key, null, value);
		}

		/// <summary>
		/// Sets an entry to a specific value
		/// </summary>
		public bool Set<T>(string key, T value)
		{
			if (typeof (T) == typeof (string))
			{
				return SetEntry(key, value as string);
			}
			if (typeof (T) == typeof (bool))
			{
				return SetEntry(key, (bool) (object) value);
			}
			if ((typeof (T).IsEnum) || (typeof (T) == typeof (int)))
			{
				return SetEntry(key, (int) (object) value);
			}
			if (typeof (T) == typeof (Int64))
			{
				return SetEntry(key, ((Int64) (object) value).ToString());
			}
			if (typeof (T) == typeof (float))
			{
				return SetEntry(key, (float) (object) value);
			}
			if (typeof (T) == typeof (double))
			{
				return SetEntry(key, (double) (object) value);
			}
			if (typeof (T) == typeof (DateTime))
			{
				return SetEntry(key, (DateTime) (object) value);
			}
			if (typeof (T).IsSerializable)
			{
				try
				{
					var folder = ApplicationTools.GetLocalAppDataPath(AppName);

					if (!Directory.Exists(folder))
					{
						Directory.CreateDirectory(folder);
					}

					var file = Path.Combine(ApplicationTools.GetLocalAppDataPath(AppName), key ?? typeof (T).Name);
					if (!file.EndsWith(".xml")) file += ".xml";

					var ser = new XmlSerializer(typeof (T));
					lock (_syncLock)
					{
						if (File.Exists(file))
						{
							File.Delete(file);
						}
						using (var fs = new FileStream(file, FileMode.OpenOrCreate))
						{
							ser.Serialize(fs, value);
						}
					}
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
			throw new ApplicationException("Unsupported Type " + typeof (T) +
				" for SettingsKeeper, use something ISerializable or string, bool, int, float, double, DateTime");
		}

		/// <summary>
		/// Gets an entry
		/// </summary>
		public T Get<T>(string key, T defaultValue)
		{
			if ((GetEntry(key) == null) && (!typeof (T).IsSerializable))
			{
				return defaultValue;
			}
			if (typeof (T) == typeof (string))
			{
				return (T) (object) GetValue(key, defaultValue as string);
			}
			if (typeof (T) == typeof (bool))
			{
				return (T) (object) GetValue(key, (bool) (object) defaultValue);
			}
			if ((typeof (T).IsEnum) || (typeof (T) == typeof (int)))
			{
				return (T) (object) GetValue(key, (int) (object) defaultValue);
			}
			if (typeof (T) == typeof (Int64))
			{
				Int64 result;
				if (Int64.TryParse(GetValue(key, (string) null), out result)) return (T) (object) result;
				return (T) (object) (Int64) GetValue(key, (double) (Int64) (object) defaultValue);
			}
			if (typeof (T) == typeof (float))
			{
				return (T) (object) GetValue(key, (float) (object) defaultValue);
			}
			if (typeof (T) == typeof (double))
			{
				return (T) (object) GetValue(key, (double) (object) defaultValue);
			}
			if (typeof (T) == typeof (DateTime))
			{
				return (T) (object) GetValue(key, (DateTime) (object) defaultValue);
			}
			if (typeof (T).IsSerializable)
			{
				try
				{
					var file = Path.Combine(ApplicationTools.GetLocalAppDataPath(AppName), key ?? typeof (T).Name);
					if (!file.EndsWith(".xml")) file += ".xml";

					var ser = new XmlSerializer(typeof (T));
					lock (_syncLock)
					{
						if (File.Exists(file))
						{
							using (var fs = new FileStream(file, FileMode.OpenOrCreate))
							{
								return (T) ser.Deserialize(fs);
							}
						}
						else
						{
							throw new ApplicationException("File " + file + "for serializable type " + typeof (T).Name + " does not exist.");
						}
					}
				}
				catch (Exception)
				{
					return defaultValue;
				}
			}
			throw new ApplicationException("Unsupported Type " + typeof (T) + " forSettingsKeeper");
		}

		/// <summary>
		/// Sets the value of a setting entry
		/// </summary>
		/// <param name="key">the setting key, can not be null</param>
		/// <param name="value">the new value of the setting</param>
		/// <returns>true, if the key could be set</returns>
		public bool SetEntry(string key, int value)
		{
			return this.SetEntry(key, value.ToString());
		}

		/// <summary>
		/// Sets the value of a setting entry
		/// </summary>
		/// <param name="key">the setting key, can not be null</param>
		/// <param name="value">the new value of the setting, can be null</param>
		/// <returns>true, if the key could be set</returns>
		public bool SetEntry(string key, bool value)
		{
			return this.SetEntry(key, value ? "1" : "0");
		}

		/// <summary>
		/// Sets the value of a setting entry
		/// </summary>
		/// <param name="key">the setting key, can not be null</param>
		/// <param name="value">the new value of the setting, can be null</param>
		/// <returns>true, if the key could be set</returns>
		public bool SetEntry(string key, Double value)
		{
			return this.SetEntry(key, value.ToString());
		}

		/// <summary>
		/// Sets the value of a setting entry with a certain category
		/// </summary>
		/// <param name="key">the setting key, can not be null</param>
		/// <param name="value">the new value of the setting</param>
		/// <returns>true, if the key could be set</returns>
		public bool SetEntry(string key, DateTime value)
		{
			return SetEntry(key, null, value);
		}

		/// <summary>
		/// Sets the value of a setting entry with a certain category
		/// </summary>
		/// <param name="key">the setting key, can not be null</param>
		/// <param name="category">the category, can be null</param>
		/// <param name="value">the new value of the setting</param>
		/// <returns>true, if the key could be set</returns>
		public bool SetEntry(string key, string category, int value)
		{
			return this.SetEntry(key, category, value.ToString());
		}

		/// <summary>
		/// Sets the value of a setting entry with a certain category
		/// </summary>
		/// <param name="key">the setting key, can not be null</param>
		/// <param name="category">the category, can be null</param>
		/// <param name="value">the new value of the setting</param>
		/// <returns>true, if the key could be set</returns>
		public bool SetEntry(string key, string category, double value)
		{
			return this.SetEntry(key, category, value.ToString());
		}

		/// <summary>
		/// Clears all entries
		/// </summary>
		/// <returns>true, if successful</returns>
		public bool ClearAllEntries()
		{
			var retVal = true;

			var entries = GetAllEntries();
			foreach (var se in entries)
			{
				retVal &= RemoveEntry(se);
			}

			return retVal;
		}

		/// <summary>
		/// Completely removes the settings file (local/ini file or registry) for this application
		/// This can be useful for uninstallation of your application
		/// </summary>
		/// <param name="appName">your application name, e.g. "InternetStarter"</param>
		public static bool RemoveSettingsFile(Managers.ManagerType type, string appName)
		{
			var manager = ManagerFactory.CreateManager(type, appName);
			manager.Init(appName, null, true);
			return manager.RemoveSettingsFile(appName);
		}

		/// <summary>
		/// Completely removes the settings file (local/ini file or registry) for this application
		/// and if selected, overwrites the existing file with a newly created one
		/// This can be useful for uninstallation of your application
		/// </summary>
		/// <param name="appName">your application name, e.g. "InternetStarter"</param>
		public static bool CreateNewSettingsFile(Managers.ManagerType type, string appName, bool overwriteExistingFile)
		{
			var manager = ManagerFactory.CreateManager(type, appName);
			manager.Init(appName, null, true);
			return manager.CreateNewSettingsFile(appName, overwriteExistingFile);
		}

		/// <summary>
		/// Retrieves the setting entry for a certain key
		/// </summary>
		/// <param name="key">The setting key</param>
		/// <returns>The setting entry, null if not found</returns>
		public SettingEntry GetEntry(string key)
		{
			return GetEntry(key, null);
		}

		/// <summary>
		/// Retrieves a list of all setting entries which start with the specified pattern
		/// </summary>
		/// <param name="pattern">The setting entry pattern</param>
		/// <returns>The settings, which, for instance, might be an empty list, but not null</returns>
		public List<SettingEntry> GetEntriesThatStartWith(string pattern)
		{
			return GetEntriesThatStartWith(pattern, null);
		}

		/// <summary>
		/// Retrieves a list of all setting entries that you have saved
		/// </summary>
		/// <returns>The list of setting, can not be null, but may be empty</returns>
		public List<SettingEntry> GetAllEntries()
		{
			return GetAllEntries(null);
		}

		/// <summary>
		/// Retrieves the setting entry for a certain key
		/// </summary>
		/// <param name="key">The setting key</param>
		/// <param name="category">the category, can be null</param>
		/// <returns>The setting entry, null if not found</returns>
		public SettingEntry GetEntry(string key, string category)
		{
			SettingEntry result;

			lock (_syncLock)
			{
				result = _manager.GetEntry(key, category);
			}

			return result;
		}

		/// <summary>
		/// Retrieves a list of all setting entries which start with the specified pattern
		/// </summary>
		/// <param name="pattern">The setting entry pattern</param>
		/// <param name="category">the category, can be null</param>
		/// <returns>The settings, which, for instance, might be an empty list, but not null</returns>
		public List<SettingEntry> GetEntriesThatStartWith(string pattern, string category)
		{
			List<SettingEntry> result;

			lock (_syncLock)
			{
				result = _manager.GetEntriesThatStartWith(pattern, category);
			}

			return result;
		}

		/// <summary>
		/// Retrieves a list of all setting entries that you have saved
		/// </summary>
		/// <param name="category">the category, can be null</param>
		/// <returns>The list of setting, can not be null, but may be empty</returns>
		public List<SettingEntry> GetAllEntries(string category)
		{
			List<SettingEntry> result;

			lock (_syncLock)
			{
				result = _manager.GetAllEntries(category);
			}

			return result;
		}

		/// <summary>
		/// Sets the value of a setting entry with a certain category
		/// </summary>
		/// <param name="key">the setting key, can not be null</param>
		/// <param name="category">the category, can be null</param>
		/// <param name="value">the new value of the setting</param>
		/// <returns>true, if the key could be set</returns>
		public bool SetEntry(string key, string category, DateTime value)
		{
			return SetEntry(new SettingEntry(key, category, null, value));
		}

		/// <summary>
		/// Sets the value of a setting entry with a certain category
		/// </summary>
		/// <param name="key">the setting key, can not be null</param>
		/// <param name="category">the category, can be null</param>
		/// <param name="value">the new value of the setting, can be null</param>
		/// <returns>true, if the key could be set</returns>
		public bool SetEntry(string key, string category, string value)
		{
			return SetEntry(new SettingEntry(key, category, value, null));
		}

		/// <summary>
		/// Sets a SettingEntry, this entry will be transferred 1:1
		/// If the entry does not exist, it will be created
		/// Otherwise it will be overwritten
		/// </summary>
		/// <param name="se">the entry</param>
		/// <returns>true, if the entry could be set</returns>
		public bool SetEntry(SettingEntry se)
		{
			bool result;

			lock (_syncLock)
			{
				result = _manager.SetEntry(se);
			}

			return result;
		}

		/// <summary>
		/// Removes the setting entry for a certain key
		/// </summary>
		/// <param name="key">the setting key, can not be null</param>
		/// <returns>true, if the key did not exist or the entry could be removed</returns>
		public bool RemoveEntry(string key)
		{
			if (GetEntry(key) != null)
			{
				bool result;

				lock (_syncLock)
				{
					result = _manager.RemoveEntry(GetEntry(key));
				}

				return result;
			}

			var file = Path.Combine(ApplicationTools.GetLocalAppDataPath(AppName), key);
			if (!file.EndsWith(".xml")) file += ".xml";
			if (File.Exists(file))
			{
				lock (_syncLock)
				{
					File.Delete(file);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes the setting for a certain entry
		/// </summary>
		/// <param name="se"></param>
		/// <returns>true, if the entry could be removed</returns>
		public bool RemoveEntry(SettingEntry se)
		{
			bool result;

			lock (_syncLock)
			{
				result = _manager.RemoveEntry(se);
			}

			return result;
		}

		public bool RemoveEntry(ZenviRio.Interfaces.ISettingEntry se)
		{
			bool result;

			lock (_syncLock)
			{
				result = _manager.RemoveEntry(se);
			}

			return result;
		}

		/// <summary>
		/// Retrieves the value of a setting entry
		/// </summary>
		/// <param name="key">the key</param>
		/// <param name="defaultValue">a default value, if no entry can be found</param>
		/// <returns>the value of the setting, might be null</returns>
		public int GetValue(string key, int defaultValue)
		{
			var se = GetEntry(key);
			if (se != null)
			{
				Int32 result;
				bool success = Int32.TryParse(se.Value, out result);
				if (success) return result;
			}

			return defaultValue;
		}

		/// <summary>
		/// Retrieves the value of a setting entry
		/// </summary>
		/// <param name="key">the key</param>
		/// <param name="defaultValue">a default value, if no entry can be found</param>
		/// <returns>the value of the setting, might be null</returns>
		public float GetValue(string key, float defaultValue)
		{
			var se = GetEntry(key);
			if (se != null)
			{
				float result;
				bool success = float.TryParse(se.Value, out result);
				if (success) return result;
			}

			return defaultValue;
		}

		/// <summary>
		/// Retrieves the value of a setting entry
		/// </summary>
		/// <param name="key">the key</param>
		/// <param name="defaultValue">a default value, if no entry can be found</param>
		/// <returns>the value of the setting, might be null</returns>
		public double GetValue(string key, double defaultValue)
		{
			var se = GetEntry(key);
			if (se != null)
			{
				Double result;
				bool success = Double.TryParse(se.Value, out result);
				if (success) return result;
			}

			return defaultValue;
		}

		/// <summary>
		/// Retrieves the value of a setting entry
		/// </summary>
		/// <param name="key">the key</param>
		/// <param name="defaultValue">a default value, if no entry can be found</param>
		/// <returns>the value of the setting, might be null</returns>
		public bool GetValue(string key, bool defaultValue)
		{
			var se = GetEntry(key);
			if (se != null)
			{
				return se.Value == "1";
			}

			return defaultValue;
		}

		/// <summary>
		/// Retrieves the value of a setting entry
		/// </summary>
		/// <param name="key">the key</param>
		/// <param name="defaultValue">a default value, if no entry can be found</param>
		/// <returns>the value of the setting, might be null</returns>
		public string GetValue(string key, string defaultValue)
		{
			var se = GetEntry(key);
			if (se != null)
			{
				return se.Value;
			}

			return defaultValue;
		}

		/// <summary>
		/// Retrieves the date of a setting entry
		/// </summary>
		/// <param name="key">the key</param>
		/// <param name="defaultValue">a default value, if no entry can be found, can not be null</param>
		/// <returns>the date of the setting entry</returns>
		public DateTime GetValue(string key, DateTime defaultValue)
		{
			var se = GetEntry(key);
			if (se != null && se.DateValue != null)
			{
				return se.DateValue.Value;
			}

			return defaultValue;
		}
	}
}
