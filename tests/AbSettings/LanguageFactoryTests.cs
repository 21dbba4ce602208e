/*
 * Tests LanguageFactory, which fills a language class's text properties from G's current language.
 * A property's text comes first from an entry under its name, then from an entry under the class's
 * prefix, then from its German or DefaultValue attribute, depending on the language's culture. The
 * tests also cover binding view model properties to such texts so they follow later language
 * changes without keeping the view model alive, rewriting a language file from the attributes, and
 * reading a file's header data. Each test builds on GTestBase, so G starts empty and the files
 * written go away afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using AbSettings;
using CalviRa;
using Xunit;

namespace AbLangTest // LocalizeVMFields takes only language classes whose namespace has no dot
{
    /// <summary>
    /// Its namespace has no dot, so LocalizeVMFields accepts it; the German attribute supplies
    /// "Titel" once the language is German.
    /// </summary>
    public class VmLang
    {
        [DefaultValue("Title"), German("Titel")] public string Caption { get; set; }
    }
}

namespace Tests.AbSettings
{
    /// <summary>
    /// Each property covers one lookup case: attribute text for both cultures, default only, entry
    /// only, prefixed entry, and nothing at all.
    /// </summary>
    public class TestLang
    {
        /// <summary>
        /// GetLocalization is given no prefix yet finds "Pre.Prefixed", so the class itself
        /// supplies the prefix.
        /// </summary>
        public const string Prefix = "Pre.";
        [DefaultValue("Hello"), German("Hallo")] public string Greeting { get; set; }
        [DefaultValue("Only")] public string OnlyDefault { get; set; }
        [DefaultValue("new"), German("neu")] public string KeyImmutable { get; set; }
        [DefaultValue("note")] public string NoteNoChange { get; set; }
        public string FromFile { get; set; }
        public string Prefixed { get; set; }
        public string Unset { get; set; }
    }

    public class TitleViewModel : ViewModelBase
    {
        public string Title { get; set; }
    }

    public class LanguageFactoryTests : GTestBase
    {
        [Theory]
        [InlineData("en", "Hello")]
        [InlineData("de", "Hallo")]
        public void FillInstance_EntryThenPrefixedKeyThenDefaults(string culture, string greeting)
        {
            SetLanguage(Lang(culture, "FromFile", "file", "Pre.Prefixed", "prefixed"));
            var t = new TestLang();
            LanguageFactory.FillInstance(typeof(TestLang), t, "Pre.");
            // A property with no entry and no attribute ends up as "" rather than null.
            Assert.Equal(new[] { "file", "prefixed", greeting, "Only", "" }, new[] { t.FromFile, t.Prefixed, t.Greeting, t.OnlyDefault, t.Unset });
        }

        [Fact]
        public void GetLocalization_EntryThenClassPrefixThenDefault()
        {
            SetLanguage(Lang("de", "FromFile", "file", "Pre.Prefixed", "prefixed"));
            Assert.Equal("file", LanguageFactory.GetLocalization(typeof(TestLang), "FromFile"));
            Assert.Equal("prefixed", LanguageFactory.GetLocalization(typeof(TestLang), "Prefixed"));
            Assert.Equal("Hallo", LanguageFactory.GetLocalization(typeof(TestLang), "Greeting"));
            // Unlike FillInstance, a key with no entry and no attribute gives null.
            Assert.Null(LanguageFactory.GetLocalization(typeof(TestLang), "Missing"));
        }

        [Theory]
        [InlineData("DE", true, false)]
        [InlineData("en", false, true)]
        [InlineData("fr", false, false)]
        [InlineData(null, false, false)]
        public void IsGermanIsEnglish(string culture, bool german, bool english)
        {
            SetLanguage(Lang(culture));
            Assert.Equal(german, LanguageFactory.IsGerman());
            Assert.Equal(english, LanguageFactory.IsEnglish());
        }

        [Fact]
        public void LocalizeVMFields_FollowsTheLanguage()
        {
            SetLanguage(Lang("en", "Caption", "Heading"));
            var vm = new TitleViewModel();
            // The dictionary maps view model property to language class property, here Title to
            // Caption, and the entry "Caption" overrides the attribute.
            LanguageFactory.LocalizeVMFields(vm, typeof(AbLangTest.VmLang), new Dictionary<string, string> { { "Title", "Caption" } });
            Assert.Equal("Heading", vm.Title);
            // The setter's change event updates the view model; Lang("de") has no Caption entry,
            // so the German attribute is used.
            G.Language = Lang("de");
            Assert.Equal("Titel", vm.Title);
            // TestLang's namespace contains dots, so it is refused with ApplicationException.
            Assert.Throws<ApplicationException>(() => LanguageFactory.LocalizeVMFields(vm, typeof(TestLang), new Dictionary<string, string>()));

            // A view model that nothing holds any more is not kept alive by G's static event.
            var left = new WeakReference(null);
            // The view model is created and bound on another thread, so no local of this method
            // can keep it reachable until the collection below.
            var screen = new Thread(() =>
            {
                var gone = new TitleViewModel();
                LanguageFactory.LocalizeVMFields(gone, typeof(AbLangTest.VmLang), new Dictionary<string, string> { { "Title", "Caption" } });
                left.Target = gone;
            });
            screen.Start();
            screen.Join();
            // A full collection plus finalizers, then a dead weak reference, shows the binding
            // holds the view model weakly.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.False(left.IsAlive);
        }

        [Fact]
        public void LocalizeVMFields_FindsTheTextUnderAbCoreAndTheNamespace()
        {
            // The key is "AbCore." + the language class's namespace + "." + the property name.
            SetLanguage(Lang("en", "AbCore.AbLangTest.Caption", "Core heading"));
            var vm = new TitleViewModel();
            LanguageFactory.LocalizeVMFields(vm, typeof(AbLangTest.VmLang), new Dictionary<string, string> { { "Title", "Caption" } });
            Assert.Equal("Core heading", vm.Title);
        }

        [Theory]
        [InlineData("English [en-US]", "Hello", "new")]
        [InlineData("Deutsch [de-DE]", "Hallo", "neu")]
        public void OverWriteLanguageFile_NewVersionFromAttributes(string name, string greeting, string immutable)
        {
            var source = WriteLang("a.lang", name, 3, "Greeting", "old", "KeyImmutable", "kept", "Extra", "x");
            var target = Path.Combine(G.GetLocalAppDataPath(), "b.lang");
            // Writes a new file from the source, taking each attribute's text for the file's
            // culture, so the old "Greeting" and "kept" are replaced.
            LanguageFactory.OverWriteLanguageFile(typeof(TestLang), source, target);
            var written = global::CalviRa.CalviRa.LoadFromFile(target);
            // The version goes from 3 to 4, and an entry with no matching property, such as
            // "Extra", comes out empty.
            Assert.Equal(4, written.Version);
            Assert.Equal(new[] { greeting, immutable, "" }, new[] { written.GetEntry("Greeting"), written.GetEntry("KeyImmutable"), written.GetEntry("Extra") });
        }

        [Fact]
        public void OverWriteLanguageFile_PreservingKeepsImmutable()
        {
            var file = WriteLang("a.lang", "English [en-US]", 3, "Greeting", "old", "KeyImmutable", "kept", "NoteNoChange", "", "Extra", "x");
            // A null target with preservation writes back into the source file.
            LanguageFactory.OverWriteLanguageFile(typeof(TestLang), file, null, true);
            var written = global::CalviRa.CalviRa.LoadFromFile(file);
            // "KeyImmutable" keeps its file value, the empty "NoteNoChange" gets its default,
            // "Extra" survives, and "OnlyDefault" is added.
            Assert.Equal(new[] { "Hello", "kept", "note", "x", "Only" },
                new[] { written.GetEntry("Greeting"), written.GetEntry("KeyImmutable"), written.GetEntry("NoteNoChange"), written.GetEntry("Extra"), written.GetEntry("OnlyDefault") });
        }

        [Fact]
        public void ExtractLanguageFileInfo()
        {
            // Translator names are trimmed and the unset second slot is left out, giving two
            // names.
            var file = WriteLang("x.lang", "Deutsch [de-DE]", 7, LanguageInfoKeyConstants.KEY_TRANSLATOR1, " Ann ", LanguageInfoKeyConstants.KEY_TRANSLATOR3, "Bob");
            var info = LanguageFactory.ExtractLanguageFileInfo(new FileInfo(file));
            // Culture "de" and subculture "DE" are parsed from "[de-DE]" in the name, and FileName
            // is the bare file name.
            Assert.Equal(new object[] { "de", "DE", "Deutsch [de-DE]", 7, "P", "2.0", "x.lang" },
                new object[] { info.LanguageCultureName, info.LanguageSubcultureName, info.LanguageName, info.Version, info.Program, info.TranslatedForProgramVersion, info.FileName });
            Assert.Equal(new[] { "Ann", "Bob" }, info.Translators);
        }
    }
}
