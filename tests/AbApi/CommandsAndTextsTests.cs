/*
 * Tests CommandComparison's order of command elements, how Promotion reads its elements and date
 * window, and how the LanguageStrings singleton is refilled when the language changes.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using AbApi;
using AbSettings;
using Tests.AbSettings;
using Xunit;

namespace Tests.AbApi
{
    public class CommandsTests
    {
        [Theory]
        [InlineData(null, "0", 0)] // no order attribute
        [InlineData(" ", null, 0)]
        [InlineData("x", "", 0)]
        [InlineData("-1", null, -1)] // negative before unmarked
        [InlineData("5", "x", 1)]
        [InlineData("2", "3", -1)]
        public void CommandComparison_MissingBlankOrNonNumericOrderCountsZero(string x, string y, int sign)
        {
            // A null order gives an element with only a "hard" attribute, so it has no order
            // attribute at all. By the rows, a missing, blank or non-numeric order counts as 0:
            // "5" against "x" is 5 against 0, giving 1, and "-1" sorts before an unmarked command.
            Func<string, XElement> command = order => new XElement("C", new XAttribute(order == null ? "hard" : "order", order ?? "1"));
            Assert.Equal(sign, Math.Sign(new CommandComparison<XElement>().Compare(command(x), command(y))));
        }

        static Promotion Promo(string from, string until)
        {
            // from and until are added only when given, since XElement skips null content.
            return new Promotion(new XElement("Promo", new XElement("target", "https://t.example/p"), new XElement("image", "https://t.example/i.png"),
                new XElement("buttontext", "Go"), from == null ? null : new XElement("from", from), until == null ? null : new XElement("until", until)));
        }

        [Fact]
        public void Promotion_ReadsItsElements_WindowIncludesTheUntilDay()
        {
            var p = Promo("01.02.2013", "14.03.2013");
            // IgnoreKey is the target URL itself, and ShownTimesKeyString puts
            // "key_promoshowntimes_" before it.
            Assert.Equal(new[] { "https://t.example/p", "https://t.example/i.png", "Go", "https://t.example/p", "key_promoshowntimes_https://t.example/p" },
                new[] { p.targetUrl, p.imageUrl, p.buttonText, p.IgnoreKey, p.ShownTimesKeyString });
            // Dates are read as dd.MM.yyyy; from is midnight of its day and until is 23:59:59 of
            // its day.
            Assert.Equal(new[] { new DateTime(2013, 2, 1), new DateTime(2013, 3, 14, 23, 59, 59) }, new[] { p.from, p.until });
            var today = DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
            // With today as both from and until, the window runs from this midnight to 23:59:59
            // today, so now falls inside it.
            p = Promo(today, today);
            var now = DateTime.Now;
            Assert.True(p.from < now && p.until > now); // as HandleElementPromotions checks it: shown the whole day
            p = Promo(null, null);
            // A missing from or until leaves the window open on that side: MinValue and MaxValue.
            Assert.Equal(new[] { DateTime.MinValue, DateTime.MaxValue }, new[] { p.from, p.until });
        }

        [Theory]
        [InlineData("2013-02-01", null)]
        [InlineData(null, "14.3.2013")]
        public void Promotion_BadDateThrows(string from, string until)
        {
            // Both a year-first date and a one-digit month fail the dd.MM.yyyy form and throw
            // FormatException.
            Assert.Throws<FormatException>(() => Promo(from, until));
        }
    }

    public class LanguageStringsTests : GTestBase
    {
        [Fact]
        public void FilledFromFileElseDefaultOrGerman_RefilledWhenTheLanguageChanges()
        {
            // Clears the private static instance, so Instance is built from the language set up on
            // the next line and not kept from an earlier test.
            typeof(LanguageStrings).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // NeueVersion is given by its bare name and InstallUpdate with LanguageStrings.Prefix,
            // and both are read; ConfirmAction has no entry and keeps its default.
            SetLanguage(Lang("en", "NeueVersion", "Newer", LanguageStrings.Prefix + "InstallUpdate", "Set up"));
            var english = LanguageStrings.Instance;
            Assert.Equal(new[] { "Newer", "Set up", "Please confirm" }, new[] { english.NeueVersion, english.InstallUpdate, english.ConfirmAction });

            G.Language = Lang("de");

            var german = LanguageStrings.Instance;
            Assert.Same(english, german); // what views are bound to
            // The German file has no entries, yet NeueVersion and InstallUpdate come back in
            // German, while IgnoreThisTypeOfNotification keeps its English default.
            Assert.Equal(new[] { "Neue Version", "Update installieren", "Ignore this type of notification" },
                new[] { german.NeueVersion, german.InstallUpdate, german.IgnoreThisTypeOfNotification });
        }
    }
}
