/*
 * What ValraRo does that holds no WPF type, under Mono: the custom file types' rules, the filter texts,
 * the program's texts in English and German, and the settings window's model (the shipped language
 * files, a language change, the automatic-updates switch, the version), the settings window's
 * manual update check and its translation editor link. G is reset as for its own
 * tests; Language's one instance is dropped first, as G's reset drops its hook on G's event.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AbSettings;
using AbSettings.Factories;
using Tests.AbSettings;
using ValraRo;
using ValraRo.Model;
using ValraRo.ViewModel;
using Xunit;

namespace Tests.ValraRo
{
    public class AppTests : GTestBase
    {
        /// <summary>
        /// Clearing Language's private static _instance makes the next Language.Instance a new
        /// object, so no texts or event handlers carry over from another test. The shared
        /// ProcessViewModel is reset because these tests add to its FilterCollection.
        /// </summary>
        public AppTests()
        {
            typeof(Language).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ProcessViewModel.Instance.ResetViewModel();
        }

        [Fact]
        public void CustomTypes_AreAddedRemovedAndCleared()
        {
            // The two filter texts overlap on "pdf", and the expected list shows the custom view
            // model splits them into types, keeping the first-seen order.
            ProcessViewModel.Instance.FilterCollection.Add(Filter.getFilterString(new[] { "doc", "pdf" }));
            ProcessViewModel.Instance.FilterCollection.Add(Filter.getFilterString(new[] { "pdf", "png" }));
            var vm = new CustomViewModel();
            Assert.Equal(new[] { "doc", "pdf", "png" }, vm.CustomCollection); // the overview's types, once each

            // null, empty and whitespace-only names each leave the add command disabled.
            foreach (var blank in new[] { null, "", "  " })
            {
                vm.NewDataType = blank;
                Assert.False(vm.AddDataTypeCommand.CanExecute(null));
            }
            vm.NewDataType = "raw";
            Assert.True(vm.AddDataTypeCommand.CanExecute(null));
            vm.AddDataTypeCommand.Execute(null);
            vm.AddDataTypeCommand.Execute(null); // the box is empty again: nothing more
            Assert.Equal(new[] { "doc", "pdf", "png", "raw" }, vm.CustomCollection);
            // Adding also empties the input box, which is why the second Execute added nothing.
            Assert.Equal("", vm.NewDataType);

            // With no type selected, the remove command is disabled.
            Assert.False(vm.RemoveSingleEntryCommand.CanExecute(null));
            var clearChanged = 0;
            // This counts the clear command's CanExecuteChanged, and a single removal must raise
            // it exactly once.
            vm.ClearListCommand.CanExecuteChanged += (s, e) => clearChanged++;
            vm.SelectedCustomType = "pdf";
            vm.RemoveSingleEntryCommand.Execute(null);
            Assert.Equal(new[] { "doc", "png", "raw" }, vm.CustomCollection);
            Assert.Equal(1, clearChanged);

            // While entries remain, both clear and set-filter are enabled; after clearing, both
            // are disabled, so an empty list can never become a filter.
            Assert.True(vm.ClearListCommand.CanExecute(null) && vm.SetCustomFilterCommand.CanExecute(null));
            vm.ClearListCommand.Execute(null);
            Assert.Empty(vm.CustomCollection);
            Assert.False(vm.ClearListCommand.CanExecute(null) || vm.SetCustomFilterCommand.CanExecute(null));
        }

        [Fact]
        public void CustomTypes_ASecondVisitReplacesTheFirstVisitsEntry()
        {
            var documents = Filter.getFilterString(Filter.DocumentsFilter);
            ProcessViewModel.Instance.FilterCollection.Add(documents);
            // There are two visits, each with a new view model: first "log" and "md", then "md"
            // alone. The expected collection keeps the documents filter and only "md|", so
            // SetCustomFilter replaces the earlier custom entry instead of adding beside it.
            foreach (var types in new[] { new[] { "log", "md" }, new[] { "md" } })
            {
                var vm = new CustomViewModel();
                vm.ClearListCommand.Execute(null);
                foreach (var type in types)
                {
                    vm.CustomCollection.Add(type);
                }
                vm.SetCustomFilter(); // what the Next button does before it shows the scan methods
            }
            Assert.Equal(new[] { documents, "md|" }, ProcessViewModel.Instance.FilterCollection);
        }

        [Fact]
        public void FilterTexts_SplitBackIntoTheirTypes()
        {
            // Each type is followed by "|", so joining several lists leaves no empty piece between
            // them, only the trailing one that RemoveEmptyEntries drops.
            Assert.Equal("doc|pdf|", Filter.getFilterString(new[] { "doc", "pdf" }));
            var lists = new[] { Filter.DocumentsFilter, Filter.VideoAudioFilter, Filter.imagesFilter };
            foreach (var list in lists)
            {
                ProcessViewModel.Instance.FilterCollection.Add(Filter.getFilterString(list));
            }
            var all = lists.SelectMany(l => l).ToArray();
            // The filters of the overview joined stay apart, as the scan reads them.
            Assert.Equal(all, ProcessViewModel.Instance.Filter.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            // The scan looks a file's extension up without its dot.
            Assert.All(all, e => Assert.Matches("^[a-z0-9]+$", e));
        }

        [Fact]
        public void Texts_AreEnglishOrGerman_AndFollowGsLanguage()
        {
            // The test starts from English so the first texts and IsGermanStatic have known
            // values.
            SetLanguage(Lang("en"));
            var l = Language.Instance;
            Assert.Equal("All files|Next|False", l.AllFilter + "|" + l.NextButton + "|" + Language.IsGermanStatic());
            var raised = "";
            l.CurrentLanguageChanged += (s, e) => raised += "language;";
            // The raised string records order: CurrentLanguageChanged comes first, then a single
            // PropertyChanged whose name is empty or null, since "all texts" is followed by
            // nothing.
            l.PropertyChanged += (s, e) => raised += "all texts" + e.PropertyName + ";";

            G.Language = Lang("de");
            // A change of G.Language keeps the same Language object, so anything bound to it sees
            // the new texts.
            Assert.Same(l, Language.Instance);
            Assert.Equal("Alle Dateien|Weiter|True", l.AllFilter + "|" + l.NextButton + "|" + Language.IsGermanStatic());
            Assert.Equal("language;all texts;", raised);

            // The extra arguments make an entry keyed by Language.Prefix plus the property name,
            // and it overrides the built-in English "Next".
            G.Language = Lang("en", Language.Prefix + "NextButton", "Go on"); // a language file's text wins
            Assert.Equal("All files|Go on", l.AllFilter + "|" + l.NextButton);
        }

        [Fact]
        public void Settings_ListTheShippedLanguages_AndAChoiceAppliesAtOnce()
        {
            // The languages listed are the files in the ValraRoLang folder beside the test
            // binaries.
            G.CalviRa = new global::CalviRa.CalviRa(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValraRoLang"));
            SetLanguage(G.GetLanguages().Single(li => li.LanguageCultureName == "en"));
            var texts = typeof(Language).GetProperties().Where(p => p.PropertyType == typeof(string)).ToList();
            // Every shipped file must hold an entry for each string property of Language; on
            // failure the message names the file and the property.
            Assert.All(G.GetLanguages(), li => Assert.All(texts, p => Assert.True(li.Entries.ContainsKey(Language.Prefix + p.Name), li.FileName + ": " + p.Name)));
            var l = Language.Instance;
            var vm = new SettingsViewModel();
            // The names are compared sorted, so the order in which the view model lists them does
            // not matter.
            Assert.Equal(new[] { "English - United States [en-US]", "German - Germany [de-DE]" }, vm.Languages.Select(v => v.Name).OrderBy(n => n));
            Assert.Equal("en", vm.Selected.LanguageInfo.LanguageCultureName);

            string changed = null;
            vm.PropertyChanged += (s, e) => changed = e.PropertyName;
            var german = vm.Languages.Single(v => v.LanguageInfo.LanguageCultureName == "de");
            vm.Selected = german;
            Assert.Equal("Selected", changed);
            Assert.Same(german, vm.Selected);
            // The choice applies at once: the same Language instance now reads German without a
            // restart.
            Assert.Equal("Einstellungen", l.SettingsTitle);
            G.Sk = null;
            // After G.Sk is set to null, the stored value is the entry's display name, not the
            // culture code "de".
            Assert.Equal("German - Germany [de-DE]", G.Sk.GetValue("Language", ""));
        }

        [Fact]
        public void Settings_AutomaticUpdatesSwitch_IsWhatTheStartReads()
        {
            var vm = new SettingsViewModel();
            // Updates are on by default, both in a new view model and in the static property.
            Assert.True(vm.AutomaticUpdatesEnabled && SettingsViewModel.AutomaticUpdatesEnabledStatic);
            vm.AutomaticUpdatesEnabled = false;
            G.Sk = null;
            // After the switch is turned off and G.Sk is set to null, both
            // G.AutomaticUpdatesEnabled and a new view model read false.
            Assert.False(G.AutomaticUpdatesEnabled || new SettingsViewModel().AutomaticUpdatesEnabled);
        }

        [Fact]
        public void Start_PushesTheProgramsSettings_TheWindowShowsTheVersion()
        {
            AppInformationFactory.InitializeSettings(G.LicenseType, C.S.Properties);
            Assert.Equal("ValraRo|ValraRo", G.S.AppName + "|" + G.S.ApplicationTitle);
            // The version text is C.S.Year followed by C.S.AppVersion in parentheses.
            Assert.Equal(C.S.Year + " (" + C.S.AppVersion + ")", new SettingsViewModel().Version);
        }

        [Fact]
        public void UpdateCheck_IsManualUnlessTheStartRunsIt()
        {
            Assert.True(C.CheckForUpdates(false).IsManualUpdateCheck); // the settings window's link
            Assert.False(C.CheckForUpdates(true).IsManualUpdateCheck); // the start's background check
        }

        [Fact]
        public void LanguageMissingLink_StartsTheEditorBesideTheProgram()
        {
            string log = Path.GetTempFileName();
            // The variable passes the log path to the started process through the inherited
            // environment, and the assert expects exactly the argument and a newline in it.
            Environment.SetEnvironmentVariable("CALVIRA_EDITOR_LOG", log);
            try
            {
                // As the settings window's link starts it while default.lang is missing.
                System.Diagnostics.Process.Start(Path.Combine(G.GetAppDirectory(), "CalviRaEditor.exe"), "default").WaitForExit();
                Assert.Equal("default" + Environment.NewLine, System.IO.File.ReadAllText(log));
            }
            finally
            {
                // Clearing the variable keeps later processes from writing into a deleted file.
                Environment.SetEnvironmentVariable("CALVIRA_EDITOR_LOG", null);
                System.IO.File.Delete(log);
            }
        }

        [Theory]
        [InlineData("", "1.0")]
        [InlineData("300", "Version 1.0,15,300,b7")]
        public void VersionInfo_NamesTheBuildWhenThereIsARevision(string revision, string expected)
        {
            // C.S is shared, so the finally empties all three values for other tests. With
            // revision 300, build number 15 and id b7 the text is "Version 1.0,15,300,b7", which
            // is version, build number, revision, id; with an empty revision it is just "1.0".
            var s = C.S;
            s.HudsonSVNRevision = revision; s.HudsonBuildNumber = "15"; s.HudsonBuildID = "b7";
            try
            {
                Assert.Equal(expected, SettingsViewModel.VersionInfo);
            }
            finally
            {
                s.HudsonSVNRevision = s.HudsonBuildNumber = s.HudsonBuildID = "";
            }
        }
    }
}
