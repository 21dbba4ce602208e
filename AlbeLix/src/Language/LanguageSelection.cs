/*
 * Holds one language choice as three linked strings: a display entry such as "English - United
 * States [en-US]", a culture such as "en" and a subculture such as "US". Each constructor fills
 * the three fields in one of three ways: as given, by parsing a display entry or culture name with
 * ExtractCulture and ExtractSubCulture, or by looking the entry up from culture and subculture
 * with GetLanguageFor. The parameterless constructor starts from the current thread's UI culture,
 * and ToString yields the display entry. The static list of entries is the same array the
 * converter offers as its dropdown values.
 */
using System;
using System.Linq;

namespace AlbeLix.Language
{
    /// <summary>
    /// used with the LanguageSelectionConverter, shows a list of possible languages for the current culture.
    /// </summary>
    public class LanguageSelection
    {
        /// <summary>
        /// This array stores all the possible languages in this fashion:
        /// name [culture-subculture]
        /// The first substring before [ ] corresponds to the name of the targeted language
        /// BUT if the [ ] has in-between the '-' character,
        /// the first part is the 'culture' and the second is the 'subculture'
        /// BUT if the [ ] has in-between NO '-' character,
        /// the content is the 'culture' AND 'subculture' is empty
        /// [taken from: http://microsoft.public.dotnet.languages.csharp.narkive.com/IIv04iqb/bon-(proposal)-better-enum-for-cultures]
        public static string[] possibleLanguages = new string[] { 
"Afrikaans [af]",
"Afrikaans - South Africa [af-ZA]",
"Albanian [sq]",
"Albanian - Albania [sq-AL]",
"Arabic [ar]",
"Arabic - Algeria [ar-DZ]",
"Arabic - Bahrain [ar-BH]",
"Arabic - Egypt [ar-EG]",
"Arabic - Iraq [ar-IQ]",
"Arabic - Jordan [ar-JO]",
"Arabic - Kuwait [ar-KW]",
"Arabic - Lebanon [ar-LB]",
"Arabic - Libya [ar-LY]",
"Arabic - Morocco [ar-MA]",
"Arabic - Oman [ar-OM]",
"Arabic - Qatar [ar-QA]",
"Arabic - Saudi Arabia [ar-SA]",
"Arabic - Syria [ar-SY]",
"Arabic - Tunisia [ar-TN]",
"Arabic - United Arab Emirates [ar-AE]",
"Arabic - Yemen [ar-YE]",
"Armenian [hy]",
"Armenian - Armenia [hy-AM]",
"Azeri [az]",
"Azeri (Cyrillic) - Azerbaijan [az-AZ-Cyrl]",
"Azeri (Latin) - Azerbaijan [az-AZ-Latn]",
"Basque [eu]",
"Basque - Basque [eu-ES]",
"Belarusian [be]",
"Belarusian - Belarus [be-BY]",
"Bulgarian [bg]",
"Bulgarian - Bulgaria [bg-BG]",
"Catalan [ca]",
"Catalan - Catalan [ca-ES]",
"Chinese - Hong Kong SAR [zh-HK]",
"Chinese - Macao SAR [zh-MO]",
"Chinese - China [zh-CN]",
"Chinese (Simplified) [zh-CHS]",
"Chinese - Singapore [zh-SG]",
"Chinese - Taiwan [zh-TW]",
"Chinese (Traditional) [zh-CHT]",
"Croatian [hr]",
"Croatian - Croatia [hr-HR]",
"Czech [cs]",
"Czech - Czech Republic [cs-CZ]",
"Danish [da]",
"Danish - Denmark [da-DK]",
"Dhivehi [div]",
"Dhivehi - Maldives [div-MV]",
"Dutch [nl]",
"Dutch - Belgium [nl-BE]",
"Dutch - The Netherlands [nl-NL]",
"English [en]",
"English - Australia [en-AU]",
"English - Belize [en-BZ]",
"English - Canada [en-CA]",
"English - Caribbean [en-CB]",
"English - Ireland [en-IE]",
"English - Jamaica [en-JM]",
"English - New Zealand [en-NZ]",
"English - Philippines [en-PH]",
"English - South Africa [en-ZA]",
"English - Trinidad and Tobago [en-TT]",
"English - United Kingdom [en-GB]",
"English - United States [en-US]",
"English - Zimbabwe [en-ZW]",
"Estonian [et]",
"Estonian - Estonia [et-EE]",
"Faroese [fo]",
"Faroese - Faroe Islands [fo-FO]",
"Farsi [fa]",
"Farsi - Iran [fa-IR]",
"Finnish [fi]",
"Finnish - Finland [fi-FI]",
"French [fr]",
"French - Belgium [fr-BE]",
"French - Canada [fr-CA]",
"French - France [fr-FR]",
"French - Luxembourg [fr-LU]",
"French - Monaco [fr-MC]",
"French - Switzerland [fr-CH]",
"Galician [gl]",
"Galician - Galician [gl-ES]",
"Georgian [ka]",
"Georgian - Georgia [ka-GE]",
"German [de]",
"German - Austria [de-AT]",
"German - Germany [de-DE]",
"German - Liechtenstein [de-LI]",
"German - Luxembourg [de-LU]",
"German - Switzerland [de-CH]",
"Greek [el]",
"Greek - Greece [el-GR]",
"Gujarati [gu]",
"Gujarati - India [gu-IN]",
"Hebrew [he]",
"Hebrew - Israel [he-IL]",
"Hindi [hi]",
"Hindi - India [hi-IN]",
"Hungarian [hu]",
"Hungarian - Hungary [hu-HU]",
"Icelandic [is]",
"Icelandic - Iceland [is-IS]",
"Indonesian [id]",
"Indonesian - Indonesia [id-ID]",
"Italian [it]",
"Italian - Italy [it-IT]",
"Italian - Switzerland [it-CH]",
"Japanese [ja]",
"Japanese - Japan [ja-JP]",
"Kannada [kn]",
"Kannada - India [kn-IN]",
"Kazakh [kk]",
"Kazakh - Kazakhstan [kk-KZ]",
"Konkani [kok]",
"Konkani - India [kok-IN]",
"Korean [ko]",
"Korean - Korea [ko-KR]",
"Kyrgyz [ky]",
"Kyrgyz - Kyrgyzstan [ky-KG]",
"Latvian [lv]",
"Latvian - Latvia [lv-LV]",
"Lithuanian [lt]",
"Lithuanian - Lithuania [lt-LT]",
"Macedonian [mk]",
"Macedonian - Former Yugoslav Republic of Macedonia [mk-MK]",
"Malay [ms]",
"Malay - Brunei [ms-BN]",
"Malay - Malaysia [ms-MY]",
"Marathi [mr]",
"Marathi - India [mr-IN]",
"Mongolian [mn]",
"Mongolian - Mongolia [mn-MN]",
"Norwegian [no]",
"Norwegian (Bokmål) - Norway [nb-NO]",
"Norwegian (Nynorsk) - Norway [nn-NO]",
"Polish [pl]",
"Polish - Poland [pl-PL]",
"Portuguese [pt]",
"Portuguese - Brazil [pt-BR]",
"Portuguese - Portugal [pt-PT]",
"Punjabi [pa]",
"Punjabi - India [pa-IN]",
"Romanian [ro]",
"Romanian - Romania [ro-RO]",
"Russian [ru]",
"Russian - Russia [ru-RU]",
"Sanskrit [sa]",
"Sanskrit - India [sa-IN]",
"Serbian (Cyrillic) - Serbia [sr-SP-Cyrl]",
"Serbian (Latin) - Serbia [sr-SP-Latn]",
"Slovak [sk]",
"Slovak - Slovakia [sk-SK]",
"Slovenian [sl]",
"Slovenian - Slovenia [sl-SI]",
"Spanish [es]",
"Spanish - Argentina [es-AR]",
"Spanish - Bolivia [es-BO]",
"Spanish - Chile [es-CL]",
"Spanish - Colombia [es-CO]",
"Spanish - Costa Rica [es-CR]",
"Spanish - Dominican Republic [es-DO]",
"Spanish - Ecuador [es-EC]",
"Spanish - El Salvador [es-SV]",
"Spanish - Guatemala [es-GT]",
"Spanish - Honduras [es-HN]",
"Spanish - Mexico [es-MX]",
"Spanish - Nicaragua [es-NI]",
"Spanish - Panama [es-PA]",
"Spanish - Paraguay [es-PY]",
"Spanish - Peru [es-PE]",
"Spanish - Puerto Rico [es-PR]",
"Spanish - Spain [es-ES]",
"Spanish - Uruguay [es-UY]",
"Spanish - Venezuela [es-VE]",
"Swahili [sw]",
"Swahili - Kenya [sw-KE]",
"Swedish [sv]",
"Swedish - Finland [sv-FI]",
"Swedish - Sweden [sv-SE]",
"Syriac [syr]",
"Syriac - Syria [syr-SY]",
"Tamil [ta]",
"Tamil - India [ta-IN]",
"Tatar [tt]",
"Tatar - Russia [tt-RU]",
"Telugu [te]",
"Telugu - India [te-IN]",
"Thai [th]",
"Thai - Thailand [th-TH]",
"Turkish [tr]",
"Turkish - Turkey [tr-TR]",
"Ukrainian [uk]",
"Ukrainian - Ukraine [uk-UA]",
"Urdu [ur]",
"Urdu - Pakistan [ur-PK]",
"Uzbek [uz]",
"Uzbek (Cyrillic) - Uzbekistan [uz-UZ-Cyrl]",
"Uzbek (Latin) - Uzbekistan [uz-UZ-Latn]",
"Vietnamese [vi]",
"Vietnamese - Vietnam [vi-VN]"
        };
        /// <summary>
        /// Returns the shared static array itself, so every instance and the converter see the same
        /// entries in the same order. GetLanguageFor relies on that order, because the first entry
        /// whose culture matches becomes its fallback result.
        /// </summary>
        public string[] PossibleLanguages
        {
            get { return possibleLanguages; }
        }
        // Default values
        public const string LANGUAGE_DEFAULT = "English - United States [en-US]";
        /// <summary>
        /// ExtractCulture returns this whenever parsing throws, for example on a null or empty
        /// input.
        /// </summary>
        public const string CULTURE_DEFAULT = "en";
        public const string SUBCULTURE_DEFAULT = "US";
        // object variables
        private string culture = CULTURE_DEFAULT;
        private string language = LANGUAGE_DEFAULT;
        private string subculture = SUBCULTURE_DEFAULT;

        public string Culture
        {
            get { return culture; }
            set { culture = value; }
        }
        public string Language
        {
            get { return language; }
            set { language = value; }
        }
        public string Subculture
        {
            get { return subculture; }
            set { subculture = value; }
        }
        public LanguageSelection()
        {
            SetLanguageFromCurrentUserSetting();
        }
        /// <summary>
        /// Stores the three values unchecked; nothing verifies that language agrees with culture
        /// and subculture or that it appears in the list.
        /// </summary>
        public LanguageSelection(string culture, string language, string subculture) 
        {
            this.culture = culture;
            this.language = language;
            this.subculture = subculture;
        }
        // Sets the language and subculture from a specific language
        public LanguageSelection(string language)
        {
            // The entry is kept as given while culture and subculture are parsed from it. "French
            // - Canada [fr-CA]" gives "fr" and "CA", and "French [fr]" gives "fr" and an empty
            // subculture.
            this.language = language;
            this.culture = ExtractCulture(language);
            this.subculture = ExtractSubCulture(language);
        }
        public LanguageSelection(string culture, string subculture)
        {
            this.culture = culture;
            this.subculture = subculture;
            // GetLanguageFor returns null when no entry has this culture, so Language and ToString
            // can then be null.
            this.language = GetLanguageFor(culture, subculture);
        }
        // Sets the language and subculture by reading the settings in the user desktop (only works in Windows)
        public void SetLanguageFromCurrentUserSetting()
        {
            // A UI culture name has no brackets, so for "de-AT" ExtractCulture takes the letters
            // before the hyphen, "de", and ExtractSubCulture takes "AT" after the hyphen. The lookup
            // reads both fields, which is why it runs last.
            this.culture = ExtractCulture(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            this.subculture = ExtractSubCulture(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            this.language = GetLanguageFor(culture, subculture);
        }
        // Allows a safe extraction of the content. 
        public static string ExtractCulture(string language)
        {
            // Any exception from the indexing or Substring calls below is swallowed, so malformed
            // input never throws and instead becomes CULTURE_DEFAULT.
            try
            {
                // Culture names such as "en-US" from CurrentUICulture take this bracket-free path.
                if (!language.Contains("["))// de, en, fr, kok
                    return language.Substring(0, Math.Max(2, language.Split('-')[0].Length)); // letters before the hyphen, which are the identifier
                else
                {   //"English - United States [en-US]"
                    // A bracketed entry with no hyphen anywhere, such as "German [de]", gives the
                    // characters between '[' and ']'.
                    if (!language.Contains("-"))
                        return language.Split('[')[1].TrimEnd(']');// de, en, fr, kok
                    else
                    {
                        // With one hyphen inside the code, the bracket sits in the second-to-last
                        // piece. "English - United States [en-US]" splits into "English ", "
                        // United States [en" and "US]", and the text after '[' is "en"; "Chinese
                        // (Simplified) [zh-CHS]" gives two pieces and also reads the first.
                        string[] content = language.Split('-');
                        // Entries with a script part, such as "Azeri (Cyrillic) - Azerbaijan
                        // [az-AZ-Cyrl]", split into four pieces, and the bracket is third from the
                        // end.
                        if (content.Length == 4) // there are 3 '-' CIP 1-1-1-1.
                        {
                            // When there is a hyphen in the language field, the culture is 
                            // always the substring before hyphen.
                            return content[content.Length - 3].Split('[')[1];
                        }
                        else // only one '-' there are 2 '-' CIP 1-1-1
                        {
                            // When there is a hyphen in the language field, the culture is 
                            // always the substring before hyphen.
                            return content[content.Length - 2].Split('[')[1];
                        }
                    }
                }
            }
            catch (Exception)
            { }
            return LanguageSelection.CULTURE_DEFAULT;
        }
        /// <summary>
        /// Keeps the first two characters of the piece after the last hyphen, dropping the closing
        /// bracket, so "en-US" and "English - United States [en-US]" both give "US". Input without
        /// a hyphen, such as "English [en]", gives an empty string. So do null input and a last
        /// piece shorter than two characters, because they throw inside the try.
        /// </summary>
        private string ExtractSubCulture(string language)
        {
            try
            {
                if (!language.Contains("-"))
                    return "";
                else
                {   //"English - United States [en-US]"
                    string[] content = language.Split('-');
                    return content[content.Length-1].Substring(0, 2);// take the last 2 letters
                }
            }
            catch (Exception)
            {
            }
            return "";
        }
        /// <summary>
        /// Scans and parses every entry and returns null if no entry's culture equals culture. The
        /// first entry with the right culture is kept as a fallback, and a later entry whose
        /// subculture also matches replaces it. For "en" and "GB", "English [en]" is picked first
        /// and then "English - United Kingdom [en-GB]" replaces it. For "en" and "XX" the result
        /// stays "English [en]". Equals is ordinal and case-sensitive, so "EN" matches nothing.
        /// </summary>
        private string GetLanguageFor(string culture, string subculture)
        {
            string selectedLanguage=null;
            string candidateCulture, candidateSubCulture;
            foreach (string candidateKnownLanguage in possibleLanguages)
            {
                candidateCulture = ExtractCulture(candidateKnownLanguage);  
                candidateSubCulture=ExtractSubCulture(candidateKnownLanguage);
                if (selectedLanguage == null && candidateCulture.Equals(culture))
                    selectedLanguage = candidateKnownLanguage;
                // Only runs for a non-empty subculture, and unlike the fallback test it is not
                // limited to the first hit, so the last full match in the list wins.
                if (subculture.Length > 0 && candidateCulture.Equals(culture) &&
                     candidateSubCulture.Equals(subculture))
                    selectedLanguage = candidateKnownLanguage;
            }
            return selectedLanguage;
        }
        /// <summary>
        /// Returns the display entry, or null when the culture lookup in a constructor found no
        /// match.
        /// </summary>
        public override string ToString()
        {
            return language;
        }
    }

}
