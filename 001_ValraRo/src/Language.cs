/*
 * The program's own texts, in the pattern of AbApi's LanguageStrings: string properties filled
 * by LanguageFactory.FillInstance from the current language file (by name or Prefix + name),
 * else from their DefaultValue, or their German attribute when the language is German. The one
 * instance is filled again when G's language changes, then raises CurrentLanguageChanged, so
 * subscribers of the instance keep hearing of every change.
 */
using System;
using System.ComponentModel;
using AbSettings;

namespace ValraRo
{
    public class Language
    {
        public const string Prefix = "ValraRo.";

        private static Language _instance;

        public static Language Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Language();
                    G.CurrentLanguageChanged += delegate { _instance.Refill(); };
                }
                return _instance;
            }
        }

        public event EventHandler CurrentLanguageChanged;

        private Language()
        {
            LanguageFactory.FillInstance(typeof(Language), this, Prefix);
        }

        private void Refill()
        {
            LanguageFactory.FillInstance(typeof(Language), this, Prefix);
            var handler = CurrentLanguageChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public static bool IsGermanStatic()
        {
            return LanguageFactory.IsGerman();
        }

        [DefaultValue("In recycle bin")]
        [German("Im Papierkorb")]
        public string RecycleBinState { get; set; }

        [DefaultValue("Recoverable")]
        [German("Wiederherstellbar")]
        public string RecoverableState { get; set; }

        [DefaultValue("Not recoverable")]
        [German("Nicht wiederherstellbar")]
        public string NotRecoverableState { get; set; }

        [DefaultValue("All files")]
        [German("Alle Dateien")]
        public string AllFilter { get; set; }

        [DefaultValue("Documents")]
        [German("Dokumente")]
        public string DocumentFilter { get; set; }

        [DefaultValue("Pictures")]
        [German("Bilder")]
        public string PictureFilter { get; set; }

        [DefaultValue("Music and videos")]
        [German("Musik und Videos")]
        public string MusicFilter { get; set; }

        [DefaultValue("Custom file types")]
        [German("Eigene Dateitypen")]
        public string CustomFilter { get; set; }

        [DefaultValue("Files are loading...")]
        [German("Dateien werden geladen...")]
        public string Filesareloading { get; set; }

        [DefaultValue("Search...")]
        [German("Suchen...")]
        public string SearchStringInTextBox { get; set; }

        [DefaultValue("Scan finished")]
        [German("Suche abgeschlossen")]
        public string ScanStateReady { get; set; }

        [DefaultValue("Scanning drive")]
        [German("Durchsuche Laufwerk")]
        public string ScanStateScanning { get; set; }

        [DefaultValue("Decoding file names")]
        [German("Entschlüssele Dateinamen")]
        public string ScanStateDecoding { get; set; }

        [DefaultValue(" of ")]
        [German(" von ")]
        public string ProgressConnector { get; set; }

        [DefaultValue("Scanning the recycle bin")]
        [German("Durchsuche den Papierkorb")]
        public string ScanStateRecycleBinScan { get; set; }

        [DefaultValue("Scan canceled")]
        [German("Suche abgebrochen")]
        public string ScanStateScanCanceled { get; set; }

        [DefaultValue("The scan was canceled.")]
        [German("Die Suche wurde abgebrochen.")]
        public string SubProgressScanCanceled { get; set; }
    }
}
