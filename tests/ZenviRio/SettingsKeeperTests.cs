/*
 * Tests SettingsKeeper over its XML, INI and registry managers: which file each constructor
 * writes, how typed values and serializable objects come back, category and prefix queries,
 * removal, clearing, and the static calls that recreate or remove the settings file. Values are
 * usually read through a new keeper, so each test checks what reached storage rather than what one
 * object holds. Every instance uses a unique app name and temp folder. Dispose deletes the app's
 * local and roaming folders and the temp folder, and the registry test deletes its own key.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using ZenviRio;
using ZenviRio.Managers;
using ZenviRio.Managers.Impl;

namespace Tests.ZenviRio
{
    /// <summary>
    /// Pet can be serialized, so Set keeps it in a file of its own named after the key;
    /// NotSerializable makes both Set and Get throw.
    /// </summary>
    [Serializable]
    public class Pet { public string Name; public int Legs; }

    public class NotSerializable { }

    public class SettingsKeeperTests : IDisposable
    {
        readonly string app = "ZrTest" + Guid.NewGuid().ToString("N");
        readonly string dir = Path.Combine(Path.GetTempPath(), "zr" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Paths sit under a fixed folder inside the special folder; for example, Local(app,
        /// "own.xml") is local app data, that folder, the app folder, then own.xml.
        /// </summary>
        static string In(Environment.SpecialFolder f, params string[] p) => Path.Combine(new[] { Environment.GetFolderPath(f), "Obrotia" }.Concat(p).ToArray());
        static string Local(params string[] p) => In(Environment.SpecialFolder.LocalApplicationData, p);
        /// <summary>
        /// The third argument true puts the file in local app data, while the "roaming" row passes
        /// false and lands in roaming app data.
        /// </summary>
        SettingsKeeper Xml() => new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app, true);

        public void Dispose()
        {
            foreach (var d in new[] { Local(app), In(Environment.SpecialFolder.ApplicationData, app), dir })
                if (Directory.Exists(d)) Directory.Delete(d, true);
        }

        [Theory]
        [InlineData("local")]
        [InlineData("roaming")]
        [InlineData("ownfile")]
        [InlineData("directory")]
        [InlineData("ini-directory")]
        [InlineData("ini-local")]
        public void ConstructorKeepsSettingsInItsFileAndANewKeeperReadsThem(string kind)
        {
            // Each row pairs a constructor with the file it must create. With the XML type, a
            // directory gets the fixed folder and the app folder inside it, while the INI
            // constructor with a directory writes straight into dir, and "ini-local" expects the
            // same .settings.xml name as XML.
            Func<SettingsKeeper> make;
            string file;
            switch (kind)
            {
                case "local": make = Xml; file = Local(app, app + ".settings.xml"); break;
                case "roaming": make = () => new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app, false); file = In(Environment.SpecialFolder.ApplicationData, app, app + ".settings.xml"); break;
                case "ownfile": make = () => new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, "own", app, true); file = Local(app, "own.xml"); break;
                case "directory": make = () => new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app, dir); file = Path.Combine(dir, "Obrotia", app, app + ".settings.xml"); break;
                case "ini-directory": make = () => new SettingsKeeper(app, dir); file = Path.Combine(dir, app + ".settings.xml"); break;
                default: make = () => new SettingsKeeper(ManagerType.Ini, app, true); file = Local(app, app + ".settings.xml"); break;
            }
            Assert.True(make().SetEntry("k", "v"));
            Assert.True(File.Exists(file));
            // Two separate keepers are used, so the value must have reached the file.
            Assert.Equal("v", make().GetValue("k", "none"));
        }

        [Fact]
        public void TypedEntriesWithCategoriesSurviveANewKeeper()
        {
            var date = new DateTime(2021, 3, 4, 5, 6, 7);
            var sk = Xml();
            sk.SetEntry("s", "text"); sk.SetEntry("i", 42); sk.SetEntry("b", true); sk.SetEntry("b0", false);
            sk.SetEntry("d", 2.5); sk.SetEntry("f", 1.25f); sk.SetEntry("dt", date);
            sk.SetEntry("ci", "cat", 7); sk.SetEntry("cd", "cat", 0.5); sk.SetEntry("cs", "cat", "x"); sk.SetEntry("cdt", "cat", date);

            sk = Xml();
            Assert.Equal("text", sk.GetValue("s", "none"));
            Assert.Equal(42, sk.GetValue("i", 0));
            Assert.True(sk.GetValue("b", false));
            Assert.False(sk.GetValue("b0", true));
            Assert.Equal(2.5, sk.GetValue("d", 0.0));
            Assert.Equal(1.25f, sk.GetValue("f", 0f));
            Assert.Equal(date, sk.GetValue("dt", DateTime.MinValue));
            Assert.Equal(7, sk.GetValue("ci", 0));
            Assert.Equal(0.5, sk.GetValue("cd", 0.0));
            Assert.Equal(date, sk.GetValue("cdt", DateTime.MinValue));
            Assert.Equal("x", sk.GetEntry("cs", "cat").Value);
            // An entry is found only with its own category, so "cs" under "other" gives null.
            Assert.Null(sk.GetEntry("cs", "other"));
            Assert.Equal(new[] { "cd", "cdt", "ci", "cs" }, sk.GetAllEntries("cat").Select(e => e.Key).OrderBy(k => k));
            // missing keys and unparsable values give the default
            Assert.Equal(-1, sk.GetValue("missing", -1));
            // "text" parses neither as an int nor as a DateTime, so the given default comes back.
            Assert.Equal(-1, sk.GetValue("s", -1));
            Assert.Equal(DateTime.MinValue, sk.GetValue("s", DateTime.MinValue));
        }

        [Fact]
        public void GenericSetGetRoundTripsIncludingEnumInt64AndASerializableFile()
        {
            var sk = Xml();
            Assert.True(sk.Set("e", DayOfWeek.Friday));
            Assert.True(sk.Set("l", 5000000000L));
            // This number is beyond 2^53, where a double cannot hold every integer, so it checks
            // that a long is kept without a double's rounding.
            Assert.True(sk.Set("t", 637504443671234567L));
            sk.SetEntry("old", 1E+17); // as a long was kept before
            Assert.True(sk.Set("b", true));
            Assert.True(sk.Set("s", "str"));
            Assert.True(sk.Set("f", 0.75f));
            Assert.True(sk.Set("pet", new Pet { Name = "Rex", Legs = 3 }));
            Assert.True(File.Exists(Local(app, "pet.xml")));

            sk = Xml();
            Assert.Equal(DayOfWeek.Friday, sk.Get("e", DayOfWeek.Monday));
            Assert.Equal(5000000000L, sk.Get("l", 0L));
            Assert.Equal(637504443671234567L, sk.Get("t", 0L));
            // The double 1E+17 written above reads back through Get as the exact long.
            Assert.Equal(100000000000000000L, sk.Get("old", 0L));
            Assert.True(sk.Get("b", false));
            Assert.Equal("str", sk.Get("s", ""));
            Assert.Equal(0.75f, sk.Get("f", 0f));
            Assert.Equal(9, sk.Get("missing", 9));
            var pet = sk.Get<Pet>("pet", null);
            Assert.Equal("Rex", pet.Name);
            Assert.Equal(3, pet.Legs);
            // A missing object key gives the null default.
            Assert.Null(sk.Get<Pet>("nopet", null));
        }

        [Fact]
        public void UnsupportedTypeThrows()
        {
            var sk = Xml();
            Assert.Throws<ApplicationException>(() => sk.Set("n", new NotSerializable()));
            sk.SetEntry("n", "1");
            // Get refuses the type even though a string is stored under the key.
            Assert.Throws<ApplicationException>(() => sk.Get<NotSerializable>("n", null));
        }

        [Fact]
        public void PrefixCategoryRemoveAndClear()
        {
            var sk = Xml();
            // pre.b and other are in category "c", and blob is an object kept in its own file.
            sk.SetEntry("pre.a", "1"); sk.SetEntry("pre.b", "c", "2"); sk.SetEntry("other", "c", "3");
            sk.Set("blob", new Pet { Name = "x" });
            Assert.Equal(new[] { "pre.a", "pre.b" }, sk.GetEntriesThatStartWith("pre.").Select(e => e.Key).OrderBy(k => k));
            Assert.Equal(new[] { "pre.b" }, sk.GetEntriesThatStartWith("pre.", "c").Select(e => e.Key));
            Assert.Equal(2, sk.GetAllEntries("c").Count);

            Assert.True(sk.RemoveEntry("pre.a"));
            Assert.Null(sk.GetEntry("pre.a"));
            Assert.True(sk.RemoveEntry("blob"));
            Assert.False(File.Exists(Local(app, "blob.xml")));
            // Removing the object entry also deletes its file, and a second removal returns false.
            Assert.False(sk.RemoveEntry("blob"));
            Assert.True(sk.RemoveEntry(sk.GetEntry("other")));
            // An entry that was never stored cannot be removed, so this returns false.
            Assert.False(sk.RemoveEntry(new SettingEntry("gone", "x")));

            sk.SetEntry("z", "9");
            Assert.True(sk.ClearAllEntries());
            Assert.Empty(sk.GetAllEntries());
            // A new keeper sees nothing either, so clearing reaches the file.
            Assert.Empty(Xml().GetAllEntries());
        }

        [Fact]
        public void StaticCreateNewAndRemoveSettingsFileWorkOnTheAppsFile()
        {
            var file = Local(app, app + ".settings.xml");
            Xml().SetEntry("k", "v");
            // With false the existing entries stay and k still reads "v"; with true the file is
            // deleted, and the next SetEntry writes a new one.
            Assert.True(SettingsKeeper.CreateNewSettingsFile(ManagerType.MANAGER_TYPE_XML, app, false));
            Assert.Equal("v", Xml().GetValue("k", ""));
            Assert.True(SettingsKeeper.CreateNewSettingsFile(ManagerType.MANAGER_TYPE_XML, app, true));
            Assert.False(File.Exists(file));
            Xml().SetEntry("k", "v");
            Assert.True(SettingsKeeper.RemoveSettingsFile(ManagerType.MANAGER_TYPE_XML, app));
            Assert.False(File.Exists(file));
            Assert.Null(Xml().GetEntry("k"));
            // Both managers are initialised on the same app in local app data, and recreating the
            // file drops "old". The XML keeper then reads only "new", so the INI manager writes
            // the same file.
            foreach (IManager m in new IManager[] { new XmlManager(), new IniManager() })
            {
                m.Init(app, null, true);
                m.SetEntry(new SettingEntry("old", "1"));
                Assert.True(m.CreateNewSettingsFile(app, true));
                m.SetEntry(new SettingEntry("new", "2"));
                Assert.Equal(new[] { "new" }, Xml().GetAllEntries().Select(e => e.Key));
            }
        }

        [Fact]
        public void RegistryManagerSetsGetsAndRemoves()
        {
            // The key lies under HKEY_CURRENT_USER, and the finally deletes it if a failed assert
            // left it behind.
            var key = "Software\\Obrotia\\" + app;
            var date = new DateTime(2020, 5, 6, 7, 8, 9);
            try
            {
                var sk = new SettingsKeeper(ManagerType.MANAGER_TYPE_REGISTRY, app);
                sk.SetEntry("p.one", "1"); sk.SetEntry("p.two", "cat", 2); sk.SetEntry("when", date); sk.SetEntry("flag", true);
                Assert.Equal(1, sk.GetValue("p.one", 0));
                Assert.True(sk.GetValue("flag", false));
                Assert.Equal(date, sk.GetValue("when", DateTime.MinValue));
                Assert.Equal("2", sk.GetEntry("p.two", "cat").Value);
                Assert.Null(sk.GetEntry("p.one", "cat"));
                // The registry manager also keeps categories: only p.two is in "cat".
                Assert.Equal(new[] { "p.two" }, sk.GetAllEntries("cat").Select(e => e.Key));
                Assert.Equal(new[] { "p.one", "p.two" }, sk.GetEntriesThatStartWith("p.").Select(e => e.Key).OrderBy(k => k));
                Assert.True(sk.RemoveEntry("p.one"));
                Assert.Null(new SettingsKeeper(ManagerType.MANAGER_TYPE_REGISTRY, app).GetEntry("p.one"));
                // Removing the settings file deletes the whole registry key.
                Assert.True(SettingsKeeper.RemoveSettingsFile(ManagerType.MANAGER_TYPE_REGISTRY, app));
                Assert.Null(Registry.CurrentUser.OpenSubKey(key));
                var rm = new RegistryManager();
                rm.Init(app, null, true);
                // Removal returns true even when the key is already gone, and
                // CreateNewSettingsFile with true creates it again.
                Assert.True(rm.RemoveSettingsFile(app));
                Assert.True(rm.CreateNewSettingsFile(app, true));
                Assert.NotNull(Registry.CurrentUser.OpenSubKey(key));
            }
            finally
            {
                if (Registry.CurrentUser.OpenSubKey(key) != null) Registry.CurrentUser.DeleteSubKeyTree(key);
            }
        }
    }
}
