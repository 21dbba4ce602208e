/*
 * The test classes import these members with "using static". Write returns the full path of the
 * file it creates, and DropApp and WithUiCulture undo what a test changed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Tests.CalviRa
{
    /// <summary>Writes small .lang files in the layout CalviRa reads, and switches the UI culture for a while.</summary>
    static class LangFiles
    {
        const string P = "CalviRa.SpecialInfo.Language.";
        public const string DE = "German - Germany [de-DE]";

        public static string Write(string dir, string file, string name, string culture, string sub, int version, params string[] keyValues)
        {
            Directory.CreateDirectory(dir);
            // Six header pairs come first, then the caller's keyValues in key/value order; with an
            // odd count, the last key is dropped by the division by two.
            var pairs = new[] { P + "Culture.Name", culture, P + "Name", name, P + "Subculture.Name", sub, P + "Program", "Prog",
                P + "Program.Version", "1.0", P + "Version", "" + version }.Concat(keyValues).ToArray();
            var path = Path.Combine(dir, file);
            // count holds the number of pairs, so six header pairs plus one entry give 7.
            new XElement("LanguageInfo", new XElement("data", new XElement("count", pairs.Length / 2),
                Enumerable.Range(0, pairs.Length / 2).Select(i => new XElement("element",
                    new XAttribute("key", pairs[2 * i]), new XAttribute("value", pairs[2 * i + 1]))))).Save(path);
            return path;
        }

        public static void DropApp(string app)
        {
            var local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotia", app);
            // The per-app settings folder under local application data is deleted only if it
            // exists.
            if (Directory.Exists(local)) Directory.Delete(local, true);
        }

        public static void WithUiCulture(string name, Action action)
        {
            var old = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(name);
            // finally restores the previous culture even when action throws.
            try { action(); }
            finally { Thread.CurrentThread.CurrentUICulture = old; }
        }
    }
}
