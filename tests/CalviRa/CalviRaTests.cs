/*
 * Tests CalviRa language files. The constructor scans a folder and its lang subfolder, keeps the
 * highest version for each culture, merges AbCore files into the matching languages and makes
 * English the backup of the rest. LanguageInfo tests cover %n parameters, parsing the culture from
 * the language name, translators, copies and loading from a file URI. LanguageManager tests write
 * files beside the test assembly and check that a saved or guessed culture sets the UI culture and
 * is stored through SettingsKeeper. Each fixture uses GUID-named folders, files and app names and
 * removes them in Dispose.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using CalviRa;
using Xunit;
using ZenviRio;
using ZenviRio.Managers;
using static Tests.CalviRa.LangFiles;
using Aft = CalviRa.CalviRa;

namespace Tests.CalviRa
{
    public class CalviRaTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a class instance per test, so every test gets its own folder and files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "cr" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A unique settings app name keeps stored languages from crossing between tests; Dispose
        /// drops it.
        /// </summary>
        readonly string app = "CrTest" + Guid.NewGuid().ToString("N");
        readonly Aft aft;

        public CalviRaTests()
        {
            var lang = Path.Combine(dir, "lang");
            // German appears three times, as versions 1, 3 and 2 (version 2 in the lang
            // subfolder), to show that only the highest version is kept.
            Write(dir, "de_v1.lang", DE, "de", "DE", 1, "A", "old");
            Write(dir, "de_v3.lang", DE, "de", "DE", 3, "A", "de A", "B", "de B");
            Write(lang, "de_v2.lang", DE, "de", "DE", 2, "A", "de2");
            Write(dir, "en.lang", "English - United States [en-US]", "en", "US", 1, "A", "en A", "C", "en C");
            Write(dir, "fr.lang", "French - France [fr-FR]", "fr", "FR", 1, "A", "fr A");
            // AbCore_de v2 competes with the v1 file in lang. The lowercase abcore_fr is still
            // merged, and it targets fr-CA while the language itself is fr-FR.
            Write(dir, "AbCore_de.lang", DE, "de", "DE", 2, "A", "core A", "D", "core D");
            Write(lang, "AbCore_de_old.lang", DE, "de", "DE", 1, "D", "old D", "E", "old E");
            Write(dir, "abcore_fr.lang", "French - Canada [fr-CA]", "fr", "CA", 1, "A", "core fr A", "D", "core fr D");
            // The constructor does all the scanning and merging, so each test sees the result of
            // these eight files.
            aft = new Aft(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
            DropApp(app);
        }

        /// <summary>
        /// Single throws unless exactly one language has the culture, so each lookup also checks
        /// for duplicates.
        /// </summary>
        LanguageInfo L(string culture) => aft.AllLanguages.Single(l => l.LanguageCultureName == culture);

        [Fact]
        public void NewestPerCultureWinsCoreFilesMergeAndEnglishBacksUpTheOthers()
        {
            // Eight files reduce to three languages, and no AbCore file becomes a language of its
            // own.
            Assert.Equal(new[] { "de", "en", "fr" }, aft.AllLanguages.Select(l => l.LanguageCultureName).OrderBy(c => c));
            var de = L("de");
            Assert.Equal(3, de.Version);
            // The core file's subculture DE matches exactly, so its "A" replaces "de A"; keys only
            // in the core file, such as "D", are added.
            Assert.Equal("core A", de.GetEntry("A"));          // exact core match overwrites
            Assert.Equal("de B", de.GetEntry("B"));
            Assert.Equal("core D", de.GetEntry("D"));
            Assert.False(de.Entries.ContainsKey("E"));          // older core file ignored
            // AbCoreVersion and AbCoreFileName record which core file was merged.
            Assert.Equal(2, de.AbCoreVersion);
            Assert.Equal("AbCore_de.lang", de.AbCoreFileName);
            var fr = L("fr");
            Assert.Equal("fr A", fr.GetEntry("A"));             // culture-only core match does not overwrite
            // The core file still adds keys the language lacks, such as "D".
            Assert.Equal("core fr D", fr.GetEntry("D"));
            Assert.Equal(1, fr.AbCoreVersion);
            // English backs up German and French but has no backup itself, so "C", which German
            // lacks, comes from English.
            Assert.Same(L("en"), de.BackupLanguage);
            Assert.Same(L("en"), fr.BackupLanguage);
            Assert.Null(L("en").BackupLanguage);
            Assert.Equal("en C", de.GetEntry("C"));
        }

        [Theory]
        [InlineData("de-DE", "de", true)]
        [InlineData("de-AT", "de", false)]
        [InlineData("ja-JP", "en", false)]
        public void GuessFollowsTheUiCulture(string ui, string expected, bool local)
        {
            WithUiCulture(ui, () =>
            {
                // de-DE finds its language exactly, de-AT falls back to de by culture, and ja-JP
                // matches nothing and gets English; HasLocalLanguage is true only for the exact
                // match.
                Assert.Equal(expected, aft.GetBestLanguageAutoGuess().LanguageCultureName);
                Assert.Equal(local, aft.HasLocalLanguage());
            });
        }

        [Theory]
        [InlineData("DE", "de", true, "de")]
        [InlineData("de", "CH", true, null)]
        [InlineData("de", "CH", false, "de")]
        [InlineData("de", null, true, "de")]
        [InlineData("it", "", false, null)]
        [InlineData(null, null, true, "en")]
        public void GetLanguageExactAndFuzzy(string culture, string sub, bool exact, string expected)
        {
            // Rows: "DE"/"de" still find de, so case is ignored. With exact true, an unknown
            // subculture gives null, while exact false falls back to the culture. A null
            // subculture matches by culture alone, an unknown culture gives null either way, and a
            // null culture gives English.
            Assert.Equal(expected, aft.GetLanguage(culture, sub, exact)?.LanguageCultureName);
        }

        [Fact]
        public void SavedLanguageIsFoundThroughTheSettingsKeeper()
        {
            var sk = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app, true);
            // Nothing is saved yet under the fresh app name, so this is null; a null keeper gives
            // null too.
            Assert.Null(aft.GetLanguage(sk));
            Assert.Null(aft.GetLanguage((SettingsKeeper)null));
            aft.SaveLanguage(sk, L("fr"));
            // A new keeper for the same app reads what SaveLanguage stored, and the result is the
            // very instance held in AllLanguages.
            Assert.Same(L("fr"), aft.GetLanguage(new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app, true)));
        }

        [Fact]
        public void LoadFromFileOfABrokenFileGivesNullAndAMessage()
        {
            var broken = Path.Combine(dir, "broken.lang");
            // Truncated XML must not throw: LoadFromFile returns null and fills the ref message.
            File.WriteAllText(broken, "<LanguageInfo><data>");
            string msg = "";
            Assert.Null(Aft.LoadFromFile(broken, ref msg));
            Assert.NotEmpty(msg);
            var noName = Path.Combine(dir, "noname.lang");
            // Well-formed data with none of the language header keys is rejected as well.
            File.WriteAllText(noName, "<LanguageInfo><data><count>1</count><element key=\"x\" value=\"y\"/></data></LanguageInfo>");
            msg = "";
            Assert.Null(Aft.LoadFromFile(noName, ref msg));
            Assert.NotEmpty(msg);
        }

        [Fact]
        public void WriteToFileThenLoadFromFileRoundTrips()
        {
            // " Bob " must come back trimmed; FilePath and FileName tell WriteToFile where to
            // write.
            var li = new LanguageInfo { LanguageName = "German - Austria [de-AT]", Version = 5, Program = "Prog", TranslatedForProgramVersion = "2.0",
                Translators = new[] { "Ann", " Bob " }, FilePath = dir, FileName = "rt.lang" };
            li.Entries["K"] = "V %1";
            Assert.True(Aft.WriteToFile(li));
            var back = Aft.LoadFromFile(Path.Combine(dir, "rt.lang"));
            // Culture and subculture were never set on li; they come back parsed from the name, so
            // de-AT gives "de" and "AT".
            Assert.Equal(new object[] { "German - Austria [de-AT]", "de", "AT", 5, "Prog", "2.0", "rt.lang" },
                new object[] { back.LanguageName, back.LanguageCultureName, back.LanguageSubcultureName, back.Version, back.Program, back.TranslatedForProgramVersion, back.FileName });
            Assert.Equal(new[] { "Ann", "Bob" }, back.Translators);
            // %1 is replaced by the first parameter.
            Assert.Equal("V x", back.GetEntry("K", "x"));
        }
    }

    public class LanguageInfoTests
    {
        [Fact]
        public void GetEntryFillsParametersAndFallsBackToTheBackupLanguage()
        {
            var en = new LanguageInfo();
            en.Entries["greet"] = "Hello %1 and %2"; en.Entries["only"] = "EN only"; en.Entries["empty"] = "E";
            // Passing en to the constructor makes it de's backup for missing keys and empty
            // values.
            var de = new LanguageInfo(en);
            de.Entries["greet"] = "Hallo %1"; de.Entries["empty"] = "";
            Assert.Equal("Hallo Ann", de.GetEntry("greet", "Ann"));
            // %1 and %2 take the array items in order.
            Assert.Equal("Hello A and B", en.GetEntryWithParameter("greet", new[] { "A", "B" }));
            Assert.Equal("EN only", de.GetEntry("only"));
            // The empty "empty" entry in de counts as missing, so the backup's "E" is used; a key
            // missing everywhere gives "".
            Assert.Equal("E", de.GetEntry("empty"));
            Assert.Equal("", de.GetEntry("nope"));
        }

        /// <summary>
        /// LanguageId joins culture and subculture, and LanguageCultureString puts a dash between
        /// them only when a subculture exists. The script part of "sr-SP-Latn" is dropped. A name
        /// without brackets gives an empty culture and a null subculture.
        /// </summary>
        [Theory]
        [InlineData(DE, "de", "DE", "deDE", "de-DE")]
        [InlineData("English [en]", "en", "", "en", "en")]
        [InlineData("Serbian (Latin) - Serbia [sr-SP-Latn]", "sr", "SP", "srSP", "sr-SP")]
        [InlineData("Deutsch", "", null, "", "")]
        public void CultureIsTakenFromTheLanguageName(string name, string culture, string sub, string id, string cultureString)
        {
            var li = new LanguageInfo { LanguageName = name };
            li.FillCultureByName();
            Assert.Equal(culture, li.LanguageCultureName);
            Assert.Equal(sub, li.LanguageSubcultureName);
            Assert.Equal(id, li.LanguageId);
            Assert.Equal(cultureString, li.LanguageCultureString);
        }

        /// <summary>
        /// The first translator is returned. For "EN" with an empty name, a fixed name is returned.
        /// No translators, or no culture, gives null.
        /// </summary>
        [Theory]
        [InlineData("fr", "Ann", "Ann")]
        [InlineData("EN", "", "OBROTIA")]
        [InlineData("fr", null, null)]
        [InlineData(null, null, null)] // no culture set
        public void Translator(string culture, string first, string expected)
        {
            // A null first means an empty translator array.
            var li = new LanguageInfo { LanguageCultureName = culture, Translators = first == null ? new string[0] : new[] { first } };
            Assert.Equal(expected, li.Translator);
        }

        [Fact]
        public void CopiesTakeEntriesOrOnlyKeys()
        {
            var src = new LanguageInfo { Program = "Prog", TranslatedForProgramVersion = "1.2" };
            src.Entries["a"] = "1"; src.Entries["b"] = "2";
            var entries = src.CopyEntriesToNewInstance();
            var keys = src.CopyKeysToNewInstance();
            // Changing the copy leaves src unchanged, so the entries are not shared; the key copy
            // keeps the keys in order with empty values.
            entries.Entries["a"] = "changed";
            Assert.Equal("1", src.Entries["a"]);
            Assert.Equal(new[] { "changed", "2" }, entries.Entries.Values);
            Assert.Equal(new[] { "", "" }, keys.Entries.Values);
            Assert.Equal(new[] { "a", "b" }, keys.Entries.Keys);
            Assert.All(new[] { entries, keys }, c => Assert.Equal(new[] { "Prog", "1.2" }, new[] { c.Program, c.TranslatedForProgramVersion }));
        }

        [Fact]
        public void LoadsFromAFileUri()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cr" + Guid.NewGuid().ToString("N"));
            try
            {
                var path = Write(dir, "u.lang", "French - Canada [fr-CA]", "fr", "CA", 4, "hello", "Bonjour");
                // The Uri constructor loads the file at once; the header keys become properties,
                // and only "hello" stays in Entries.
                var li = new LanguageInfo(new Uri(path));
                Assert.Equal(new object[] { "u.lang", 4, "Prog", "1.0", "French - Canada [fr-CA]", "fr", "CA" },
                    new object[] { li.FileName, li.Version, li.Program, li.TranslatedForProgramVersion, li.LanguageName, li.LanguageCultureName, li.LanguageSubcultureName });
                Assert.Equal(new[] { "hello" }, li.Entries.Keys);
                Assert.Equal("Bonjour", li.GetEntry("hello"));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void EditorOffersCultureNamesForLanguageName()
        {
            var conv = TypeDescriptor.GetProperties(typeof(LanguageInfo))["LanguageName"].Converter;
            Assert.True(conv.GetStandardValuesSupported());
            Assert.True(conv.GetStandardValuesExclusive());
            var items = conv.GetStandardValues().Cast<string>().ToList();
            Assert.Contains(DE, items);
            // Every offered name must parse to a non-empty culture, so each has the bracketed form
            // FillCultureByName reads.
            Assert.All(items, i => { var li = new LanguageInfo { LanguageName = i }; li.FillCultureByName(); Assert.NotEmpty(li.LanguageCultureName); });
        }
    }

    public class LanguageManagerTests : IDisposable
    {
        /// <summary>
        /// The files go into the lang folder beside the test assembly, and tag prefixes them so
        /// that Dispose deletes only this test's files.
        /// </summary>
        readonly string lang = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang");
        readonly string tag = Guid.NewGuid().ToString("N");
        readonly string app = "LmTest" + Guid.NewGuid().ToString("N");
        readonly SettingsKeeper sk;

        public LanguageManagerTests()
        {
            // "blank" is empty in en and de, so GetTranslation has to fall back to its default.
            Write(lang, tag + "en.lang", "English - United States [en-US]", "en", "US", 1, "hi", "Hello", "blank", "");
            Write(lang, tag + "de.lang", DE, "de", "DE", 1, "hi", "Hallo", "blank", "");
            Write(lang, tag + "fr.lang", "French - France [fr-FR]", "fr", "FR", 1, "hi", "Salut");
            sk = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app, true);
        }

        public void Dispose()
        {
            foreach (var f in Directory.GetFiles(lang, tag + "*")) File.Delete(f);
            // The shared lang folder is removed only when nothing else is left in it.
            if (!Directory.EnumerateFileSystemEntries(lang).Any()) Directory.Delete(lang);
            DropApp(app);
        }

        [Fact]
        public void SavedCultureSetsTheUiCultureAndTranslates()
        {
            // The saved pair must win over the en-US UI culture set below.
            sk.SetEntry("abcore.calvira.culture", "de");
            sk.SetEntry("abcore.calvira.subculture", "DE");
            WithUiCulture("en-US", () =>
            {
                LanguageManager.InitializeLanguageManager(sk);
                // This is checked inside WithUiCulture because the old culture is restored
                // afterwards.
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
            });
            // Instance is static and comes from the InitializeLanguageManager call above.
            var lm = LanguageManager.Instance;
            Assert.Equal(DE, lm.CurrentLanguageName);
            Assert.Equal("Hallo", lm.GetTranslation("hi", "x"));
            // A missing or empty translation gives the default; without a default it gives "".
            Assert.Equal("dflt", lm.GetTranslation("missing", "dflt"));
            Assert.Equal("dflt", lm.GetTranslation("blank", "dflt"));
            Assert.Equal("", lm.GetTranslation("missing"));
            var supported = lm.GetSupportedLanguages();
            var count = lm.Aft.AllLanguages.Count;
            Assert.Equal(count, supported.Count);
            // GetSupportedLanguages returns a separate list, so clearing it leaves AllLanguages
            // intact.
            supported.Clear();
            Assert.Equal(count, lm.Aft.AllLanguages.Count);
        }

        [Fact]
        public void WithoutASavedCultureTheGuessIsSaved()
        {
            WithUiCulture("fr-FR", () =>
            {
                // With no saved culture, fr-FR is guessed, set as the UI culture and saved.
                LanguageManager.InitializeLanguageManager(sk);
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
            });
            Assert.Equal("Salut", LanguageManager.Instance.GetTranslation("hi"));
            var saved = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app, true);
            // A fresh keeper reads the pair back, which shows it was written to the store and not
            // only held in memory.
            Assert.Equal(new[] { "fr", "FR" }, new[] { saved.GetValue("abcore.calvira.culture", ""), saved.GetValue("abcore.calvira.subculture", "") });
        }
    }
}
