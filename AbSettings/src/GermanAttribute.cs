/*
 * Attribute carrying a German text for the member it marks, plus one shared LanguageInfo
 * describing German.
 */
using System;
using CalviRa;

namespace AbSettings
{
    public class GermanAttribute : Attribute
    {
        public GermanAttribute(string germanTranslation)
        {
            Value = germanTranslation;
        }

        public string Value { get; set; }
        public static readonly LanguageInfo LanguageInfo = new LanguageInfo() { LanguageCultureName = "de", LanguageName = "German [de]" };
    }
}
