/*
 * Defines the key names for metadata entries in language files. Each key begins with
 * "CalviRa.SpecialInfo.". LanguageInfo's URI loader recognises the "Language" keys by their
 * suffix, while the translator keys, which lack that segment, are stored as ordinary entries.
 */
using System;

namespace CalviRa
{
    public class LanguageInfoKeyConstants
    {

        public const string KEY_TRANSLATOR1 = "CalviRa.SpecialInfo.Translator1";
        public const string KEY_TRANSLATOR2 = "CalviRa.SpecialInfo.Translator2";
        public const string KEY_TRANSLATOR3 = "CalviRa.SpecialInfo.Translator3";
        public const string KEY_TRANSLATOR4 = "CalviRa.SpecialInfo.Translator4";
        public const string KEY_TRANSLATOR5 = "CalviRa.SpecialInfo.Translator5";

        /// <summary>
        /// The ID and Date keys share the language prefix but match none of the loader's suffix
        /// checks, so LanguageInfo does not keep their values.
        /// </summary>
        public const string KEY_LANGUAGE_ID = "CalviRa.SpecialInfo.Language.ID";


        public const string KEY_LANGUAGE_NAME = "CalviRa.SpecialInfo.Language.Name";

        public const string KEY_LANGUAGE_CULTURE_NAME = "CalviRa.SpecialInfo.Language.Culture.Name";

        public const string KEY_LANGUAGE_SUBCULTURE_NAME = "CalviRa.SpecialInfo.Language.Subculture.Name";

        public const string KEY_LANGUAGE_VERSION = "CalviRa.SpecialInfo.Language.Version";

        public const string KEY_LANGUAGE_DATE = "CalviRa.SpecialInfo.Language.Date";

        public const string KEY_LANGUAGE_PROGRAM = "CalviRa.SpecialInfo.Language.Program";

        public const string KEY_LANGUAGE_PROGRAM_VERSION = "CalviRa.SpecialInfo.Language.Program.Version";

    }
}
