/*
 * A setting record with a key, an optional category, a string value, an optional date and an
 * optional id. Identity rests on the key alone and falls back to the id only when both keys are
 * null. Hash codes follow the key, so lists and hash-based collections treat same-key entries as
 * one whatever their category or value.
 */
using ZenviRio.Interfaces;
using System;

namespace ZenviRio
{
    public class SettingEntry : ISettingEntry
    {
        private string key;

        private string category;

        private string value;

        /// <summary>
        /// Used for equality only when both keys are null.
        /// </summary>
        private int? id = default(int?);

        private DateTime? dateValue = default(DateTime?);

        public SettingEntry()
        {
        }

        public SettingEntry(string key, string category, string value, DateTime? dateValue)
        {
            this.key = key;
            this.category = category;
            this.value = value;
            this.dateValue = dateValue;
        }

        public SettingEntry(string key, string value)
        {
            this.key = key;
            this.value = value;
        }

        public int? Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        public string Category
        {
            get
            {
                return category;
            }
            set
            {
                category = value;
            }
        }

        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public DateTime? DateValue
        {
            get
            {
                return dateValue;
            }
            set
            {
                dateValue = value;
            }
        }

        /// <summary>
        /// Prefers the string value, then the date's text, then an empty string. For example, a
        /// null value with a date set gives the date's formatted text.
        /// </summary>
        public override string ToString()
        {
            if (value == null && !dateValue.HasValue)
            {
                return "";
            }
            if (value == null)
            {
                return dateValue.ToString();
            }
            return value;
        }

        /// <summary>
        /// Entries with the same key are equal. When both keys are null the ids decide, and two
        /// null ids count as equal. A non-SettingEntry argument fails the cast, and a null key
        /// compared with a non-null key throws in key.Equals; both land in the catch and give
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            try
            {
                SettingEntry settingsEntry = (SettingEntry)obj;
                if (key == null && settingsEntry.key==null)
                {
                    return id == settingsEntry.id;
                }
                return key.Equals(settingsEntry.key);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Consistent with Equals: equal keys give equal hashes, and every null-key entry hashes to
        /// 0 whatever its id.
        /// </summary>
        public override int GetHashCode()
        {
            if (key == null)
            {
                return 0;
            }
            return key.GetHashCode();
        }
    }
}
