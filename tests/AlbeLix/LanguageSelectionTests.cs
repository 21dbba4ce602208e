/*
 * Tests LanguageSelection: parsing an entry such as "Name [cc-SS]" or a bare culture name into
 * culture and subculture, finding the list entry from a culture/subculture pair, reading the
 * thread's UI culture when no argument is given, and the two TypeConverters that offer the list to
 * property editors. The UI-culture test changes the current thread's culture and restores it in
 * finally.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using AlbeLix.Language;
using Xunit;

namespace Tests.AlbeLix
{
    public class LanguageSelectionTests
    {
        [Theory]
        [InlineData("en-US", "en", "US")]
        [InlineData("German [de]", "de", "")]
        [InlineData("Konkani [kok]", "kok", "")]
        [InlineData("English - United States [en-US]", "en", "US")]
        [InlineData("Chinese (Simplified) [zh-CHS]", "zh", "CH")]
        [InlineData("Azeri (Latin) - Azerbaijan [az-AZ-Latn]", "az", "La")]
        [InlineData("", "en", "")]
        [InlineData(null, "en", "")]
        public void An_entry_or_culture_name_gives_culture_and_subculture(string language, string culture, string subculture)
        {
            var selection = new LanguageSelection(language);
            // ToString returns the argument unchanged. The subculture is two characters: "zh-CHS"
            // gives "CH" and "az-AZ-Latn" gives "La". Empty and null give "en" with an empty
            // subculture.
            Assert.Equal(new[] { language, culture, subculture }, new[] { selection.ToString(), selection.Culture, selection.Subculture });
            Assert.Equal(culture, LanguageSelection.ExtractCulture(language));
        }

        [Theory]
        [InlineData("en", "GB", "English - United Kingdom [en-GB]")]
        [InlineData("en", "XX", "English [en]")]
        [InlineData("en", "", "English [en]")]
        [InlineData("ko", "", "Korean [ko]")]
        [InlineData("EN", "US", null)]
        public void Culture_and_subculture_find_the_entry_or_fall_back_to_the_first_of_the_culture(string culture, string subculture, string language)
        {
            // An unknown ("XX") or empty subculture falls back to the first entry with that
            // culture; "EN" matches no entry, so Language is null.
            Assert.Equal(language, new LanguageSelection(culture, subculture).Language);
        }

        [Fact]
        public void Without_arguments_the_ui_culture_is_taken_and_with_three_they_are_kept()
        {
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // de-AT must map to its full list entry; kok-IN checks a three-letter culture
                // code.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-AT");
                var selection = new LanguageSelection();
                Assert.Equal(new[] { "German - Austria [de-AT]", "de", "AT" }, new[] { selection.Language, selection.Culture, selection.Subculture });
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("kok-IN");
                Assert.Equal("Konkani - India [kok-IN]", new LanguageSelection().Language);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
            // With three arguments, the middle string is returned unchanged even though it matches
            // neither the other arguments nor the list.
            Assert.Equal("Some [xx]", new LanguageSelection("yy", "Some [xx]", "ZZ").ToString());
        }

        [Fact]
        public void Converters_offer_the_list_and_convert_between_entry_and_selection()
        {
            var converter2 = new LanguageSelectionConverter2();
            foreach (var converter in new TypeConverter[] { new LanguageSelectionConverter(), converter2 })
            {
                // Both converters must report a fixed, exclusive list, so an editor offers only
                // these values.
                Assert.True(converter.GetStandardValuesSupported(null) && converter.GetStandardValuesExclusive(null));
                // The values must equal possibleLanguages, in the same order.
                Assert.Equal(LanguageSelection.possibleLanguages, converter.GetStandardValues(null).Cast<string>());
            }
            // ConvertFrom parses an entry; ConvertTo gives the same entry back, passes a plain
            // string through and maps null to null.
            var selection = (LanguageSelection)converter2.ConvertFrom("German - Germany [de-DE]");
            Assert.Equal(new[] { "de", "DE" }, new[] { selection.Culture, selection.Subculture });
            Assert.Equal("German - Germany [de-DE]", converter2.ConvertTo(selection, typeof(string)));
            Assert.Equal("typed", converter2.ConvertTo("typed", typeof(string)));
            Assert.Null(converter2.ConvertTo(null, typeof(string)));
        }
    }
}
