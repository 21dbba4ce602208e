/*
 * Fills the string properties of language classes from G.Language entries and falls back to
 * DefaultValueAttribute or GermanAttribute values. It also keeps view-model properties in step
 * with those entries. FillInstance lists a type's public instance properties, and Fill sets each
 * settable string one, passing any that stay empty to ExecutePropertySetterViaReflection.
 * LocalizeVMField sets a view-model property once through GetLocalization, then sets it again on
 * each G.CurrentLanguageChanged event through a weakly held reference. OverWriteLanguageFile reads
 * a language file with ExtractLanguageFileInfo, rebuilds its entries from attribute values and
 * writes the result to disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace AbSettings
{
    ///<summary>
    /// This class encapsulates the generic process of getting a Language file from the GettingStarted Item from SettingsKeeper.
    /// Also it can be utilized to extract the properties to a TextFile.
    ///</summary>
    public class LanguageFactory
    {
        /// <summary>
        /// Joined with the language class's namespace and a trailing dot to form the fallback key
        /// prefix in LocalizeVMFields; for example, namespace Ui gives 'AbCore.Ui.'.
        /// </summary>
        private const string AbCoreNamespacePrefix = "AbCore.";

        public static bool storeReferenceForSerialization = false;

        /// <summary>
        /// Returns the names of public instance properties only, read-only and non-string ones
        /// included; static properties are left out, and callers filter by type and setter
        /// themselves.
        /// </summary>
        private static string[] GetPropertyNamesFromType(Type type)
        {
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            int size = properties.Length;
            string[] propertyNames = new string[size];
            for (int i = 0; i < size; i++)
            {
                propertyNames[i] = properties[i].Name;
            }
            return propertyNames;
        }

        /// <summary>
        /// Fills the Language Properties, called Lang-Items in this class within an instance.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="instanceOfThisTypeToGetFilled"></param>
        /// <param name="prefixNamespace"></param>
        public static void FillInstance(Type type, object instanceOfThisTypeToGetFilled, String prefixNamespace)
        {
            // Every public instance property name goes to Fill, which skips any that is not a
            // string or lacks a public setter.
            string[] propertyNames = GetPropertyNamesFromType(type);
            Fill(type, propertyNames, prefixNamespace, instanceOfThisTypeToGetFilled);
        }

        /// <summary>
        /// Fills the Language Properties, called Lang-Items in this class within an instance.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="propertyNames"></param>
        /// <param name="prefixNamespace"></param>
        /// <param name="instanceToGetFilled"></param>
        private static void Fill(Type type, string[] propertyNames, String prefixNamespace, object instanceToGetFilled)
        {
            // Declared outside the loop so the catch block knows which property was being
            // processed when the exception was thrown.
            string entryName = string.Empty;
            try
            {
                foreach (string entry in propertyNames)
                {
                    entryName = entry;
                    PropertyInfo prop = type.GetProperty(entryName);
                    // GetSetMethod without arguments returns only a public setter, so properties
                    // with private setters are skipped without a log entry.
                    bool isSettableString = (prop.PropertyType == typeof(string) && prop.GetSetMethod() != null);

                    if (isSettableString)
                    {
                        string entryValue = string.Empty;
                        // Lookup order is the bare property name first, then prefixNamespace plus
                        // the name; for property Title and prefix 'AbCore.Ui.', an empty result
                        // for 'Title' leads to a second lookup of 'AbCore.Ui.Title'. If G.Language
                        // is null, both lookups are skipped and the value stays empty.
                        if (G.Language != null)
                        {
                            entryValue = G.Language.GetEntry(entryName);
                            if (String.IsNullOrEmpty(entryValue))
                                entryValue = G.Language.GetEntry(prefixNamespace + entryName);
                        }

                        // The property is assigned even when the lookup gave an empty string, so
                        // any earlier value is overwritten before an attribute default is tried.
                        prop.SetValue(instanceToGetFilled, entryValue, null);

                        // With no entry found, a property that has neither DefaultValueAttribute
                        // nor GermanAttribute is only logged and stays empty; otherwise its
                        // attribute default is applied.
                        if (String.IsNullOrEmpty(entryValue))
                        {
                            object[] propertyAttributes = type.GetProperty(entryName).GetCustomAttributes(typeof(DefaultValueAttribute), false);
                            object[] propertyAttributesGer = type.GetProperty(entryName).GetCustomAttributes(typeof(GermanAttribute), false);
                            if (propertyAttributes.Length == 0 && propertyAttributesGer.Length == 0)
                            {
                                G.log(String.Format("PROPERTY {0} NOT SET AND DOESN'T HAVE ANY ATTRIBUTE DEFAULTS!", entryName));
                                continue;
                            }
                            ExecutePropertySetterViaReflection(type, entryName, instanceToGetFilled);
                        }

                        entryName = string.Empty;
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                // A NullReferenceException anywhere in the loop ends it: the property named by
                // entryName gets its attribute default, and the properties after it are not filled
                // in this call.
                G.log("The value Settings.DevelopmentPath might not be set correctly,");
                G.log(" or you have a string not defined in your default.lang file, or via an Attribute");
                G.log(ex.Message);
                G.log(ex.StackTrace);
                ExecutePropertySetterViaReflection(type, entryName, instanceToGetFilled);
            }
        }

        public static bool IsGerman()
        {
            // IsGerman and IsEnglish compare the whole lowercased culture name exactly, so a
            // culture name such as 'de-DE' becomes 'de-de' and matches neither.
            return !String.IsNullOrEmpty(GetLanguageShortLettersLowercase()) && GetLanguageShortLettersLowercase() == "de";
        }

        public static bool IsEnglish()
        {
            return !String.IsNullOrEmpty(GetLanguageShortLettersLowercase()) && GetLanguageShortLettersLowercase() == "en";
        }

        public static string GetLanguageShortLettersLowercase()
        {
            // Returns null instead of throwing when G.Language or its culture name is null; the
            // parameterless ToLower uses the current culture's casing rules.
            if (G.Language == null || G.Language.LanguageCultureName == null) return null;
            return G.Language.LanguageCultureName.ToLower();
        }

        /// <summary>
        /// Applies an attribute default: the GermanAttribute value when IsGerman() is true and that
        /// value is non-empty, otherwise the DefaultValueAttribute value. When the chosen value is
        /// empty, nothing is set and the property keeps what it had. For example, with culture
        /// 'de', German 'Datei' and default 'File', the property becomes 'Datei'; with culture 'en'
        /// it becomes 'File'.
        /// </summary>
        private static void ExecutePropertySetterViaReflection(Type type, string propertyName, object instanceToGetFilled)
        {
            object[] propertyAttributes = type.GetProperty(propertyName).GetCustomAttributes(typeof(DefaultValueAttribute), false);
            object[] propertyAttributesGer = type.GetProperty(propertyName).GetCustomAttributes(typeof(GermanAttribute), false);
            // we have an attribute with the 'default' value
            // let's invoke it
            string localeDefaultValue = String.Empty;
            string germanDefaultValue = String.Empty;
            // An attribute is read only when it occurs exactly once; the DefaultValueAttribute
            // value is cast to string, so it has to hold a string or null.
            if ((propertyAttributes).Length == 1)
            {
                DefaultValueAttribute attr = ((DefaultValueAttribute)propertyAttributes[0]);
                localeDefaultValue = attr != null ? (string)attr.Value : String.Empty;
            }

            if (propertyAttributesGer.Length == 1)
            {
                var germanAttr = ((GermanAttribute)propertyAttributesGer[0]);
                germanDefaultValue = germanAttr != null ? germanAttr.Value : localeDefaultValue;
            }

            string defaultValue = (IsGerman() && !String.IsNullOrEmpty(germanDefaultValue) ? germanDefaultValue : localeDefaultValue);
            if (!String.IsNullOrEmpty(defaultValue))
            {
                G.log(String.Format("PROPERTY {0} NOT SET! Replacing with DefaultValue {1}", propertyName, defaultValue));
                type.GetProperty(propertyName).SetValue(instanceToGetFilled, defaultValue, null);
            }
        }

        /// <summary>
        /// Builds the fallback prefix from the language class's namespace and registers each pair
        /// in the map, where the key is the view-model property name and the value is the language
        /// key. The namespace must be a single segment: 'Ui' gives 'AbCore.Ui.', while 'My.Ui'
        /// throws ApplicationException before any property is touched. A type without a namespace
        /// leaves the prefix null.
        /// </summary>
        public static void LocalizeVMFields(INotifyPropertyChanged viewModel, Type languageClassType, Dictionary<string, string> viewModelPropertyNameVsLanguageKeys)
        {
            string abcoreNamespace = null;
            string languageNamespace = languageClassType.Namespace;
            if (!String.IsNullOrEmpty(languageNamespace))
            {
                if (languageNamespace.Contains(".")) throw new ApplicationException("Namespace of the target class should not contain a '.'");
                abcoreNamespace = AbCoreNamespacePrefix + languageClassType.Namespace + ".";
            }

            foreach (KeyValuePair<string, string> entry in viewModelPropertyNameVsLanguageKeys)
            {
                LocalizeVMField(viewModel, languageClassType, entry.Key, entry.Value, abcoreNamespace);
            }
        }

        public static void LocalizeVMField(
            INotifyPropertyChanged viewModel, 
            Type languageClassType, 
            string viewModelPropertyName, 
            string languageKey, 
            string abcoreNamespace = null)
        {
            // The first call sets the property right away; the handler below repeats the same
            // lookup on each G.CurrentLanguageChanged event.
            localizeProperty(viewModel, viewModelPropertyName, languageKey, languageClassType, abcoreNamespace);
            // G's static event holds the view model only weakly, and its handler leaves the event
            // once the view model is gone.
            WeakReference weakViewModel = new WeakReference(viewModel);
            // Declared before it is assigned so the anonymous delegate can refer to itself when it
            // unsubscribes.
            EventHandler handler = null;
            handler = delegate
                {
                    INotifyPropertyChanged target = weakViewModel.Target as INotifyPropertyChanged;
                    if (target == null)
                    {
                        G.CurrentLanguageChanged -= handler;
                        return;
                    }
                    // Uses the captured key, language type and prefix, so each later event
                    // resolves the same lookup against G.Language as it is at that moment.
                    localizeProperty(target, viewModelPropertyName, languageKey, languageClassType, abcoreNamespace);
                };
            G.CurrentLanguageChanged += handler;
        }

        public static PropertyChangingEventHandler fieldChanges { get; set; }

        /// <summary>
        /// Looks up the text with GetLocalization and writes it to the named view-model property
        /// only when it differs from the current value, so an unchanged text causes no set. An
        /// empty or null result is logged but still written, which clears the property.
        /// viewModelPropertyName must name a public string property on the view model's runtime
        /// type.
        /// </summary>
        private static void localizeProperty(
            INotifyPropertyChanged viewModel, 
            string viewModelPropertyName, 
            string languageKey, 
            Type languageClassType, 
            string abcoreNamespace)
        {
            // A null or empty abcoreNamespace makes GetLocalization read the language class's own
            // Prefix constant instead.
            string localizedString = GetLocalization(languageClassType, languageKey, abcoreNamespace);
            if (String.IsNullOrEmpty(localizedString))
            {
                G.log("No localization found for key " + languageKey + " (Namespace: " + abcoreNamespace + ")");
            }
            PropertyInfo prop = viewModel.GetType().GetProperty(viewModelPropertyName);
            string originalLocalization = (string)prop.GetValue(viewModel, BindingFlags.Public, null, null, System.Globalization.CultureInfo.InvariantCulture);
            if (originalLocalization != localizedString)
                prop.SetValue(viewModel, localizedString, null);
        }

        /// <summary>
        /// Rewrites a language file from attribute values on languageType. For a file whose culture
        /// name is exactly 'de', each settable string property's GermanAttribute value is used;
        /// otherwise its DefaultValueAttribute value is used, and properties without that attribute
        /// are left out. changedEntries counts values that differ from the file's current entry and
        /// is only logged. Without preserveEntriesFromFile, a fresh LanguageInfo holding only these
        /// entries is written; with it, the file is reloaded and the entries are merged in.
        /// </summary>
        public static void OverWriteLanguageFile(Type languageType, string languageFilePath, 
            string targetFilePath = default(string), 
            bool preserveEntriesFromFile = false)
        {
            string[] languageProperties = GetPropertyNamesFromType(languageType);
            CalviRa.LanguageInfo loadedLanguageFile = ExtractLanguageFileInfo(new System.IO.FileInfo(languageFilePath));
            Dictionary<string, string> writeableEntries = new Dictionary<string, string>();
            int changedEntries = 0;
            foreach (string fieldName in languageProperties)
            {
                if (
                    (languageType.GetProperty(fieldName) != null && languageType.GetProperty(fieldName).PropertyType == typeof(string)
                    && languageType.GetProperty(fieldName).GetSetMethod() != null))
                {
                    object[] propertyAttributes = null;
                    if (loadedLanguageFile.LanguageCultureName == "de")
                    {
                        propertyAttributes = languageType.GetProperty(fieldName).GetCustomAttributes(typeof(GermanAttribute), false);
                    }
                    else
                    {
                        propertyAttributes = languageType.GetProperty(fieldName).GetCustomAttributes(typeof(DefaultValueAttribute), false);
                    }

                    string loadedEntryValue = loadedLanguageFile.GetEntry(fieldName);
                    
                    // Only a property carrying exactly one attribute of the chosen kind
                    // contributes an entry.
                    if (propertyAttributes.Length == 1)
                    {
                        if (loadedLanguageFile.LanguageCultureName != "de")
                        {
                            DefaultValueAttribute defaultAttribute = ((DefaultValueAttribute)propertyAttributes[0]);
                            string defaultvalue = (string)defaultAttribute.Value;
                            // For example, a file entry 'Fil' against attribute value 'File'
                            // counts as one change, and the attribute value is stored either way.
                            if (loadedEntryValue != defaultvalue)
                                changedEntries++;

                            writeableEntries.Add(fieldName, defaultvalue);
                        }
                        else
                        {
                            GermanAttribute deAttribute = ((GermanAttribute)propertyAttributes[0]);
                            string defaultvalue = deAttribute.Value;
                            if (loadedEntryValue != defaultvalue)
                                changedEntries++;
                            writeableEntries.Add(fieldName, defaultvalue);
                        }
                    }
                }
            }
            // targetFilePath defaults to default(string), which is null, so leaving it out
            // overwrites the source file.
            if (targetFilePath == null) targetFilePath = languageFilePath;
            
            // When no property contributed an entry, nothing is written, though the change count
            // is still logged.
            if (writeableEntries.Count > 0)
            {
                CalviRa.LanguageInfo lng = null;

                if (preserveEntriesFromFile)
                {
                    lng = CalviRa.CalviRa.LoadFromFile(languageFilePath);
                    foreach (KeyValuePair<string,string> kv in writeableEntries)
                    {
                        // Keys ending in 'immutable' or 'nochange', in any letter case (for
                        // example 'TitleNoChange'), are filled only when the file has no value for
                        // them yet; all other keys overwrite the existing entry.
                        if (kv.Key.ToLower().EndsWith("immutable") || kv.Key.ToLower().EndsWith("nochange"))
                        {
                            string writtenvalue = lng.GetEntry(kv.Key);
                            if (string.IsNullOrEmpty(writtenvalue))
                                lng.Entries[kv.Key] = kv.Value;
                        }
                        else
                        {
                            lng.Entries[kv.Key] = kv.Value;
                        }
                    }
                }
                else
                {
                    // Header data is copied from the parsed source file with the version raised by
                    // one, so version 3 becomes 4, and DateOfTranslation is set to the current
                    // time.
                    lng = new CalviRa.LanguageInfo();
                    lng.LanguageName = loadedLanguageFile.LanguageName;
                    lng.Version = loadedLanguageFile.Version + 1;
                    lng.DateOfTranslation = DateTime.Now;
                    lng.Program = loadedLanguageFile.Program;
                    lng.TranslatedForProgramVersion = loadedLanguageFile.TranslatedForProgramVersion;
                    lng.Translators = loadedLanguageFile.Translators;

                    foreach (KeyValuePair<string, string> kv in writeableEntries)
                    {
                        lng.Entries.Add(kv.Key, kv.Value);
                    }

                }
                CalviRa.CalviRa.WriteToFile(lng, targetFilePath);
            }
            G.log("Entires changed: " + changedEntries);
        }

        /// <summary>
        /// Merges attribute entries into the file loaded from originalLanguageFile.FilePath, using
        /// the same immutable/nochange rule as OverWriteLanguageFile. It then writes to the
        /// relative path '../../default.lang', which is resolved against the process's current
        /// directory rather than the source location. Nothing happens when the dictionary is empty
        /// or File.Exists is false for the path.
        /// </summary>
        private static void writeAttributeValuesToLangFile(Dictionary<string, string> attributeEntries, CalviRa.LanguageInfo originalLanguageFile)
        {
            string destinatedPath = originalLanguageFile.FilePath;
            if (attributeEntries.Count > 0 && File.Exists(destinatedPath))
            {
                CalviRa.LanguageInfo lng = CalviRa.CalviRa.LoadFromFile(destinatedPath);
                foreach (KeyValuePair<string, string> kv in attributeEntries)
                {
                    if (kv.Key.ToLower().EndsWith("immutable") || kv.Key.ToLower().EndsWith("nochange"))
                    {
                        string value = lng.GetEntry(kv.Key);
                        if (string.IsNullOrEmpty(value))
                            lng.Entries[kv.Key] = kv.Value;
                    }
                    else
                    {
                        lng.Entries[kv.Key] = kv.Value;
                    }
                }
                string targetPath = @"../../default.lang";
                CalviRa.CalviRa.WriteToFile(lng, targetPath);
            }
        }


        /// <summary>
        /// Deserializes a LanguageInfo from XML with DTD processing prohibited and no resolver,
        /// then fills its header fields from special keys in the Entries dictionary. The culture,
        /// name, subculture, program and program-version keys must all be present, or the
        /// dictionary indexer throws KeyNotFoundException. Returns null when the file has no
        /// entries. FileName receives the file name and FilePath the directory name.
        /// </summary>
        public static CalviRa.LanguageInfo ExtractLanguageFileInfo(System.IO.FileInfo info)
        {
            XmlSerializer xs = new XmlSerializer(typeof(CalviRa.LanguageInfo));
            CalviRa.LanguageInfo loadedlng;
            using (System.IO.StreamReader reader = info.OpenText())
            {
                XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                loadedlng = xs.Deserialize(xmlReader) as CalviRa.LanguageInfo;
            }
            loadedlng.FileName = info.Name;
            loadedlng.FilePath = info.DirectoryName;
            Dictionary<string, string> entries = loadedlng.Entries;
            if (entries == null) return null;

            // readonly information
            loadedlng.BackupLanguage = null;
            // DateOfTranslation is the time of reading, not a value taken from the file.
            loadedlng.DateOfTranslation = DateTime.Now;
            loadedlng.LanguageCultureName = entries["CalviRa.SpecialInfo.Language.Culture.Name"];
            loadedlng.LanguageName = entries["CalviRa.SpecialInfo.Language.Name"];
            loadedlng.LanguageSubcultureName = entries["CalviRa.SpecialInfo.Language.Subculture.Name"];
            loadedlng.Program = entries["CalviRa.SpecialInfo.Language.Program"];
            loadedlng.TranslatedForProgramVersion = entries["CalviRa.SpecialInfo.Language.Program.Version"];
            try
            {
                // '7' gives version 7; a non-numeric value such as '7a', or a missing key, throws
                // inside the try and falls back to 1.
                loadedlng.Version = int.Parse(entries["CalviRa.SpecialInfo.Language.Version"]);
            }
            catch (Exception)
            {
                loadedlng.Version = 1;
            }

            // Translator1 through Translator5 are read in that order, and missing, blank or
            // whitespace-only values are skipped while the others are trimmed; for example,
            // entries ' A ' and ' ' yield the single translator 'A'.
            List<string> translators = new List<string>();
            string translator = null;
            if (entries.ContainsKey("CalviRa.SpecialInfo.Translator1"))
            {
                translator = entries["CalviRa.SpecialInfo.Translator1"];

                if (translator != null && translator.Trim().Length > 0)
                {
                    translators.Add(translator.Trim());
                }
            }
            if (entries.ContainsKey("CalviRa.SpecialInfo.Translator2"))
            {
                translator = entries["CalviRa.SpecialInfo.Translator2"];

                if (translator != null && translator.Trim().Length > 0)
                {
                    translators.Add(translator.Trim());
                }
            }
            if (entries.ContainsKey("CalviRa.SpecialInfo.Translator3"))
            {
                translator = entries["CalviRa.SpecialInfo.Translator3"];

                if (translator != null && translator.Trim().Length > 0)
                {
                    translators.Add(translator.Trim());
                }
            }
            if (entries.ContainsKey("CalviRa.SpecialInfo.Translator4"))
            {
                translator = entries["CalviRa.SpecialInfo.Translator4"];

                if (translator != null && translator.Trim().Length > 0)
                {
                    translators.Add(translator.Trim());
                }
            }
            if (entries.ContainsKey("CalviRa.SpecialInfo.Translator5"))
            {
                translator = entries["CalviRa.SpecialInfo.Translator5"];

                if (translator != null && translator.Trim().Length > 0)
                {
                    translators.Add(translator.Trim());
                }
            }

            loadedlng.Translators = translators.ToArray();
            return loadedlng;
        }

        /// <summary>
        /// Gets the locale language entry value for type.propertyName or retrieves it or returns null
        /// </summary>
        /// <param name="type">
        /// The designated Language Class as Type for reflection.
        /// </param>
        /// <param name="propertyName">
        /// The name of the libe from the designated Language Class (static)
        /// </param>
        /// <returns></returns>
        public static string GetLocalization(Type type, string propertyName, string prefixNamespace = "")
        {
            string entryValue = null;
            // The public field 'Prefix' of the language class is read only when no prefix was
            // passed; GetRawConstantValue works for const fields and throws
            // InvalidOperationException for others.
            if (type != null && String.IsNullOrEmpty(prefixNamespace))
            {
                FieldInfo prefixField = type.GetField("Prefix");

                if (prefixField != null)
                {
                    object obj = prefixField.GetRawConstantValue();
                    if (obj != null)
                    {
                        prefixNamespace = obj.ToString();
                    }
                }
            }

            if (G.Language != null)
            {
                entryValue = G.Language.GetEntry(propertyName);
                if (String.IsNullOrEmpty(entryValue))
                    entryValue = G.Language.GetEntry(prefixNamespace + propertyName);
            }

            // A non-empty language entry always wins over any attribute default.
            if (!String.IsNullOrEmpty(entryValue))
            {
                return entryValue;
            }
            // Falling back to attributes requires a type with a public string property of that
            // name; otherwise null is returned.
            if (type == null) return null;
            PropertyInfo prop = type.GetProperty(propertyName);

            if (prop == null) return null;

            bool isString = (prop.PropertyType == typeof(string));

            if (!isString) return null;

            object[] propertyAttributes = type.GetProperty(propertyName).GetCustomAttributes(typeof(DefaultValueAttribute), false);
            object[] propertyAttributesGer = type.GetProperty(propertyName).GetCustomAttributes(typeof(GermanAttribute), false);

            // Unlike ExecutePropertySetterViaReflection, this takes the first attribute even when
            // several exist, and it returns the chosen value, possibly null, instead of assigning
            // it.
            string germanDefaultValue = null,
                localeDefaultValue = null;
            if ((propertyAttributesGer).Length > 0)
            {
                var attr = (GermanAttribute)propertyAttributesGer[0];
                if (attr.Value != null)
                {
                    germanDefaultValue = attr.Value;
                }
            }
            if ((propertyAttributes).Length > 0)
            {
                DefaultValueAttribute attr = ((DefaultValueAttribute)propertyAttributes[0]);
                if (attr.Value != null)
                {
                    localeDefaultValue = (string)attr.Value;
                }
            }

            // The German value is chosen when IsGerman() is true and that value is non-empty;
            // otherwise the DefaultValueAttribute value is used, which may be null.
            string defaultValue = (IsGerman() && !String.IsNullOrEmpty(germanDefaultValue) ? germanDefaultValue : localeDefaultValue);
            return defaultValue;
        }
    }
}
