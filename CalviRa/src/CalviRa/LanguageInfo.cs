/*
 * Holds one translation table, mapping text keys to translated strings, together with metadata
 * such as language name, culture codes, version and target program, and resolves lookups through a
 * chain of backup languages. An instance is built empty, loaded from an XML file at a URI, or
 * copied from another instance. The URI loader sends keys under the language special-info prefix
 * into metadata fields and all other keys into Entries, then derives the culture codes from the
 * language name. Lookups run GetEntry → GetEntryWithListParameter → GetEntryWithParameter, which
 * replaces %1, %2 and so on with the arguments. WriteXml and ReadXml carry only the entries, not
 * the metadata.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using CalviRaEditor;
using log4net;

namespace CalviRa
{
    public class LanguageInfo : IXmlSerializable
    {

        private string languageName = null;
        private int version = 1;
        private DateTime dateOfTranslation;
        private string program = null;
        private string translatedForProgramVersion = null;
        /// <summary>
        /// Starts as an empty array rather than null, so Translator can read it without a null
        /// check on a fresh instance.
        /// </summary>
        private string[] translators = new string[] { };
        private string fileName = null;
        private string filePath = null;
        /// <summary>
        /// Keys are unique, so adding an existing key through Add throws ArgumentException in the
        /// loader, in the copy methods and in ReadXml.
        /// </summary>
        private Dictionary<string, string> entries = new Dictionary<string, string>();
        /// <summary>
        /// Consulted by GetEntryWithParameter when this table has no entry or an empty one; the
        /// backup may itself have a backup, so lookups walk the whole chain.
        /// </summary>
        private LanguageInfo backupLanguage = null;
        public string AbCoreFilePath;
        public string AbCoreFileName;
        public int AbCoreVersion = 0;

        /// <summary>
        /// Set to "" by FillCultureByName when the language name cannot be parsed, while the
        /// subculture is then set to null.
        /// </summary>
        private string languageCultureName;
        private string languageSubcultureName;


        public LanguageInfo(LanguageInfo backupLang)
        {
            this.backupLanguage = backupLang;
            dateOfTranslation = DateTime.Now;
        }


        /// <summary>
        /// FileName is the text after the last '/', so a URI ending in "/lang/de.xml" gives
        /// "de.xml"; FilePath is left unset. A plain key that occurs twice throws from Entries.Add,
        /// and an element with a key but no value attribute throws when its Value is read.
        /// </summary>
        public LanguageInfo(Uri urlToLoadFrom)
        {
            string urlString = urlToLoadFrom.ToString();
            int pos = urlString.LastIndexOf("/");
            string sub = urlString.Substring(pos + 1);
            this.FileName = sub;

            XmlDocument doc = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(urlToLoadFrom.ToString()))
            {
                doc.Load(reader);
            }
            XmlNodeList list = doc.GetElementsByTagName("element");
            foreach (XmlNode node in list)
            {
                if (node.Attributes["key"] != null)
                {
                    string key = node.Attributes["key"].Value;
                    string value = node.Attributes["value"].Value;
                    // Translator keys such as "CalviRa.SpecialInfo.Translator1" lack the
                    // "Language" segment, so they land in Entries like ordinary texts.
                    if (key.StartsWith("CalviRa.SpecialInfo.Language")
                        == false)
                    {
                        Entries.Add(key, value);
                    }
                    else
                    {
                        // Special keys with an empty value, and special keys matching none of the
                        // suffixes below (for example Language.ID or Language.Date), are dropped.
                        if (value != null && value.Length > 0)
                        {
                            if (key.EndsWith("Language.Version"))
                            {
                                // int.Parse throws FormatException if the file holds a non-numeric
                                // version.
                                version = int.Parse(value);
                            }
                            else
                            {
                                if (key.EndsWith("Language.Program.Version"))
                                {
                                    TranslatedForProgramVersion = value;
                                }
                                else
                                {
                                    if (key.EndsWith("Language.Program"))
                                    {
                                        this.program = value;
                                    }
                                    else
                                    {
                                        if (key.EndsWith("Subculture.Name"))
                                        {
                                            languageSubcultureName = value;
                                        }
                                        else
                                        {
                                            if (key.EndsWith("Language.Name"))
                                            {
                                                LanguageName = value;
                                            }
                                            else
                                            {
                                                if (key.EndsWith("Culture.Name"))
                                                {
                                                    languageCultureName = value;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            dateOfTranslation = DateTime.Now;
            // Runs last and resets both culture fields before parsing them from LanguageName, so
            // any Culture.Name or Subculture.Name values read above are replaced.
            FillCultureByName();
        }

        public LanguageInfo()
        {
            this.backupLanguage = null;
            this.dateOfTranslation = DateTime.Now;
        }


        [ReadOnly(true)]
        public string LanguageId
        {
            get
            {
                if (string.IsNullOrEmpty(this.LanguageSubcultureName))
                {
                    return LanguageCultureName;
                }
                else
                {
                    return LanguageCultureName + LanguageSubcultureName;
                }
            }
        }

        [Browsable(false)]
        [ReadOnly(true)]
        public string FullFilePath
        {
            get
            {
                // Needs both FilePath and FileName to be set; Path.Combine throws
                // ArgumentNullException if either is null, which is the case for FilePath after
                // the URI constructor.
                return System.IO.Path.Combine(FilePath, FileName);
            }
        }

        [TypeConverterAttribute(typeof(LanguageSelectionConverter))]
        public string LanguageName
        {
            get
            {
                return this.languageName;
            }
            set
            {
                this.languageName = value;
            }
        }


        [Browsable(false)]
        public string LanguageCultureName
        {
            get
            {
                return languageCultureName;
            }
            set
            {
                languageCultureName = value;
            }
        }

        [Browsable(false)]
        public string LanguageSubcultureName
        {
            get
            {
                return languageSubcultureName;
            }
            set
            {
                languageSubcultureName = value;
            }
        }

        [Browsable(false)]
        public string LanguageCultureString
        {
            get
            {
                // Appends the subculture only when it is exactly two characters: "de" with "AT"
                // gives "de-AT", but a subculture of "" or "ABC" leaves just "de".
                StringBuilder culture = new StringBuilder(LanguageCultureName);
                if (LanguageSubcultureName != null && LanguageSubcultureName.Length == 2)
                {
                    culture.Append("-");
                    culture.Append(LanguageSubcultureName);
                }
                return culture.ToString();
            }
        }

        public string[] Translators
        {
            get
            {
                return this.translators;
            }
            set
            {
                this.translators = value;
            }
        }


        /// <summary>
        /// Returns the first translator when it is non-empty; otherwise a fixed default name for
        /// culture "de" or "en" (compared case-insensitively), and null for any other culture.
        /// </summary>
        public string Translator
        {
            get
            {
                if (this.translators != null && this.translators.Length > 0 &&
                    string.IsNullOrEmpty(this.translators[0]) == false)
                {
                    return this.translators[0];
                }
                else
                {
                    if (string.Equals(this.LanguageCultureName, "de", StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(this.LanguageCultureName, "en", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return "OBROTIA";
                    }
                    return null;
                }
            }
        }


        public int Version
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        public DateTime DateOfTranslation
        {
            get
            {
                return this.dateOfTranslation;
            }
            set
            {
                this.dateOfTranslation = value;
            }
        }

        public string Program
        {
            get
            {
                return this.program;
            }
            set
            {
                this.program = value;
            }
        }

        public string TranslatedForProgramVersion
        {
            get
            {
                return this.translatedForProgramVersion;
            }
            set
            {
                this.translatedForProgramVersion = value;
            }
        }

        [Browsable(false)]
        public Dictionary<string, string> Entries
        {
            get
            {
                return this.entries;
            }
            set
            {
                this.entries = value;
            }
        }

        [Browsable(false)]
        public LanguageInfo BackupLanguage
        {
            get
            {
                return this.backupLanguage;
            }
            set
            {
                this.backupLanguage = value;
            }
        }

        [Browsable(false)]
        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
            }
        }

        [Browsable(false)]
        public string FilePath
        {
            get
            {
                return this.filePath;
            }
            set
            {
                this.filePath = value;
            }
        }

        /// <summary>
        /// Parses a name of the form "Text [culture-subculture]". For "Deutsch [de-AT]", splitting
        /// on '[' gives "Deutsch " and "de-AT]", and splitting the second part on '-' and ']' gives
        /// "de", "AT", "", so the culture is "de" and the subculture "AT". For "English [en]", the
        /// parts are "en" and "", so the subculture becomes "" and LanguageId is just "en".
        /// </summary>
        public void FillCultureByName()
        {
            this.languageCultureName = "";
            languageSubcultureName = null;

            string s = this.languageName;
            // Names shorter than four characters, or with no '[', leave the culture "" and the
            // subculture null.
            if(s == null || s.Length < 4)
            {
                return;
            }

            char[] delimiterChars = new char[] { '[' };
            string[] words = s.Split(delimiterChars);
            if (words.Length < 2)
            {
                return;
            }
            
            char[] delimiterChars2 = new char[] { '-', ']' };
            words = words[1].Split(delimiterChars2);
            if (words.Length > 0)
            {
                this.languageCultureName = words[0];
            }
            if (words.Length > 1)
            {
                this.languageSubcultureName = words[1];
            }
        }


        /// <summary>
        /// The copy gets the program, the target program version and a separate dictionary holding
        /// the same entries. Its language name, culture codes, translators, backup, file name and
        /// path stay unset, and its version is the default 1.
        /// </summary>
        public LanguageInfo CopyEntriesToNewInstance()
        {
            LanguageInfo copy = new LanguageInfo();
            copy.dateOfTranslation = DateTime.Now;
            copy.program = this.program;
            copy.translatedForProgramVersion = TranslatedForProgramVersion;
            copy.entries = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> entry in this.entries)
            {
                copy.entries.Add(entry.Key, entry.Value);
            }
            return copy;
        }

        /// <summary>
        /// Keeps every key but gives each an empty value. Lookups treat empty values like missing
        /// ones, so the copy falls back to its backup if one is later assigned.
        /// </summary>
        public LanguageInfo CopyKeysToNewInstance()
        {
            LanguageInfo copy = new LanguageInfo();
            copy.dateOfTranslation = DateTime.Now;
            copy.program = this.program;
            copy.translatedForProgramVersion = TranslatedForProgramVersion;
            copy.entries = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> entry in this.entries)
            {
                copy.entries.Add(entry.Key, "");
            }
            return copy;
        }


        /// <summary>
        /// A missing or empty entry is looked up in the backup. With no backup, the result is ""
        /// whether the key is missing or empty, so the method never returns null. Placeholders are
        /// then replaced in index order: "Saved %1 of %2" with ["3", "5"] becomes "Saved 3 of 5".
        /// </summary>
        public string GetEntryWithParameter(string id, string[] parameters)
        {
            string s = null;
            if (this.entries.ContainsKey(id))
            {
                s = this.entries[id];
            }
            if (s == null || s.Length == 0)
            {
                if (backupLanguage != null)
                {
                    // The backup has already substituted the parameters, and it returns "" rather
                    // than null, so s is non-null from here on.
                    s = this.backupLanguage.GetEntryWithParameter(id, parameters);
                }
                if (s == null)
                {
                    return "";
                }
            }
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    s = s.Replace("%" + (i + 1), parameters[i]);
                }
            }
            return s;
        }

        /// <summary>
        /// A null list goes to GetEntry(id); GetEntry(id, parameter) always passes a non-null list,
        /// so these overloads do not call each other in a loop.
        /// </summary>
        public string GetEntryWithListParameter(string id, List<string> parameters)
        {
            if (parameters != null)
            {
                return this.GetEntryWithParameter(id, parameters.ToArray());
            }
            else
            {
                return GetEntry(id);
            }
        }

        public string GetEntry(string id, string parameter)
        {
            // A null parameter yields an empty list, so the lookup runs with no placeholder
            // replacement.
            List<String> parameterList = new List<string>();
            if (parameter != null)
            {
                parameterList.Add(parameter);
            }
            return this.GetEntryWithListParameter(id, parameterList);
        }

        public string GetEntry(string id)
        {
            return this.GetEntry(id, null);
        }

        /// <summary>
        /// Returns the dictionary the instance itself uses rather than a copy, so changes made
        /// through it affect later lookups.
        /// </summary>
        public Dictionary<string, string> GetAllEntries()
        {
            return this.entries;
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Writes a "data" element holding a "count" element with the entry total, then one
        /// "element" per entry with key and value attributes; metadata fields are not written.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("data");
            writer.WriteStartElement("count");
            writer.WriteString("" + entries.Count);
            writer.WriteEndElement();
            foreach (string key in entries.Keys)
            {
                writer.WriteStartElement("element");
                writer.WriteAttributeString("key", key);
                writer.WriteAttributeString("value", entries[key]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Consumes the enclosing element that wraps this object before reaching "data".
            reader.ReadStartElement();
            reader.ReadStartElement("data");
            reader.ReadStartElement("count");
            // The count read here decides how many elements the loop tries to read, so the count
            // written by WriteXml must match the number of entries that follow.
            int count = int.Parse(reader.ReadString());
            reader.ReadEndElement();
            try
            {
                for (int i = 0; i < count; i++)
                {
                    // MoveToContent skips whitespace to the next element; if that element has no
                    // key, the reader does not advance, and the remaining passes see the same
                    // node.
                    reader.MoveToContent();
                    string key = reader.GetAttribute("key");
                    if (key != null)
                    {
                        // Entries are added to whatever the dictionary already holds, so reading
                        // into a non-empty instance can hit an existing key and throw.
                        entries.Add(key, reader.GetAttribute("value"));
                        reader.ReadStartElement("element");
                    }
                }
            }
            catch (ArgumentNullException)
            {
            }
            // The two end tags close "data" and then the enclosing element opened first.
            reader.ReadEndElement();
            reader.ReadEndElement();
        }

        #endregion

        public override string ToString()
        {
            // Gives the display text, for example in a list of languages; it is null when no name
            // has been set.
            return LanguageName;
        }

    }




}
