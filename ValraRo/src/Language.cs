/*
 * The program's own texts, in the pattern of AbApi's LanguageStrings: string properties filled
 * by LanguageFactory.FillInstance from the current language file (by name or Prefix + name),
 * else from their DefaultValue, or their German attribute when the language is German. The one
 * instance is filled again when G's language changes, then raises CurrentLanguageChanged, so
 * subscribers of the instance keep hearing of every change, and PropertyChanged for all its texts,
 * so the views bound to them show the new ones at once.
 */
using System;
using System.ComponentModel;
using AbSettings;

namespace ValraRo
{
    public class Language : INotifyPropertyChanged
    {
        /// <summary>
        /// With this prefix, the prefixed key for NextButton is ValraRo.NextButton, so the dot at
        /// its end belongs to the key.
        /// </summary>
        public const string Prefix = "ValraRo.";

        private static Language _instance;

        public static Language Instance
        {
            get
            {
                // The subscription sits inside the null check, so it is made once and each
                // language change refills the one instance exactly once. The handler reads the
                // static field rather than capturing a local.
                if (_instance == null)
                {
                    _instance = new Language();
                    G.CurrentLanguageChanged += delegate { _instance.Refill(); };
                }
                return _instance;
            }
        }

        public event EventHandler CurrentLanguageChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fills the texts before Instance returns the object, so even the first read gives filled
        /// texts rather than nulls.
        /// </summary>
        private Language()
        {
            LanguageFactory.FillInstance(typeof(Language), this, Prefix);
        }

        /// <summary>
        /// Texts are filled before either event is raised, so handlers of CurrentLanguageChanged
        /// and bindings refreshed by PropertyChanged both read the new language. Each handler is
        /// copied to a local first, so an unsubscribe between the check and the call cannot leave a
        /// null to call.
        /// </summary>
        private void Refill()
        {
            LanguageFactory.FillInstance(typeof(Language), this, Prefix);
            var handler = CurrentLanguageChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                // An empty property name tells listeners such as WPF bindings that every property
                // may have changed, so one event refreshes all the texts below.
                propertyChanged(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// Needs no instance, so calling it neither creates Instance nor subscribes to G's language
        /// change.
        /// </summary>
        public static bool IsGermanStatic()
        {
            return LanguageFactory.IsGerman();
        }

        /// <summary>
        /// A new text needs the same three parts as this one. It needs a settable string property,
        /// so it can be filled after construction, plus DefaultValue and German, which give the
        /// values used when the language file has no entry for it.
        /// </summary>
        [DefaultValue("In recycle bin")]
        [German("Im Papierkorb")]
        public string RecycleBinState { get; set; }

        [DefaultValue("Recoverable")]
        [German("Wiederherstellbar")]
        public string RecoverableState { get; set; }

        [DefaultValue("Not recoverable")]
        [German("Nicht wiederherstellbar")]
        public string NotRecoverableState { get; set; }

        /// <summary>
        /// These texts are shown to the user and change with the language, so comparing them with a
        /// fixed string would match in one language only.
        /// </summary>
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

        /// <summary>
        /// The leading and trailing spaces are part of the value in both languages, so text put on
        /// either side of it needs no spaces of its own. An entry for it in a language file should
        /// keep them too.
        /// </summary>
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

        [DefaultValue("Where were the files deleted?")]
        [German("Wo wurden die Dateien gelöscht?")]
        public string DrivesTitle { get; set; }

        [DefaultValue("Which files are you looking for?")]
        [German("Welche Dateien suchen Sie?")]
        public string FileTypesTitle { get; set; }

        /// <summary>
        /// NextButton and BackButton are separate texts, each filled on its own, so a language file
        /// giving only one leaves the other at its default.
        /// </summary>
        [DefaultValue("Next")]
        [German("Weiter")]
        public string NextButton { get; set; }

        [DefaultValue("Back")]
        [German("Zurück")]
        public string BackButton { get; set; }

        [DefaultValue("Enter the file extensions to search for, for example pdf.")]
        [German("Geben Sie die gesuchten Dateiendungen ein, zum Beispiel pdf.")]
        public string CustomFilterDescription { get; set; }

        [DefaultValue("Add")]
        [German("Hinzufügen")]
        public string AddButton { get; set; }

        [DefaultValue("Remove")]
        [German("Entfernen")]
        public string RemoveButton { get; set; }

        [DefaultValue("Clear list")]
        [German("Liste leeren")]
        public string ClearListButton { get; set; }

        [DefaultValue("How should the drives be searched?")]
        [German("Wie sollen die Laufwerke durchsucht werden?")]
        public string ScanMethodTitle { get; set; }

        [DefaultValue("Deep scan (takes longer and finds more)")]
        [German("Tiefensuche (dauert länger und findet mehr)")]
        public string DeepScanOption { get; set; }

        [DefaultValue("Also list the files in the recycle bin")]
        [German("Auch die Dateien im Papierkorb auflisten")]
        public string RecycleBinOption { get; set; }

        [DefaultValue("Start scan")]
        [German("Suche starten")]
        public string StartScanButton { get; set; }

        [DefaultValue("The scan is about to start.")]
        [German("Die Suche beginnt gleich.")]
        public string AdvertisingText { get; set; }

        /// <summary>
        /// Each German column header here is longer than its English one, so anything sized to fit
        /// the English texts may cut them off.
        /// </summary>
        [DefaultValue("File")]
        [German("Datei")]
        public string FileColumn { get; set; }

        [DefaultValue("Size")]
        [German("Größe")]
        public string SizeColumn { get; set; }

        [DefaultValue("State")]
        [German("Zustand")]
        public string StateColumn { get; set; }

        [DefaultValue("Cancel")]
        [German("Abbrechen")]
        public string CancelButton { get; set; }

        [DefaultValue("Scan again")]
        [German("Erneut suchen")]
        public string RescanButton { get; set; }

        [DefaultValue("Restore selected files")]
        [German("Ausgewählte Dateien wiederherstellen")]
        public string RecoverButton { get; set; }

        [DefaultValue("Restoring the files...")]
        [German("Die Dateien werden wiederhergestellt...")]
        public string RestoreRunning { get; set; }

        [DefaultValue("The files were restored.")]
        [German("Die Dateien wurden wiederhergestellt.")]
        public string RestoreReady { get; set; }

        [DefaultValue("Target folder:")]
        [German("Zielordner:")]
        public string RestoreTargetFolder { get; set; }

        [DefaultValue("Open folder")]
        [German("Ordner öffnen")]
        public string OpenFolderButton { get; set; }

        [DefaultValue("Back to start")]
        [German("Zurück zum Start")]
        public string ToStartButton { get; set; }

        [DefaultValue("Settings")]
        [German("Einstellungen")]
        public string SettingsTitle { get; set; }

        [DefaultValue("Language")]
        [German("Sprache")]
        public string LanguageLabel { get; set; }

        [DefaultValue("Check for updates automatically")]
        [German("Automatisch nach Updates suchen")]
        public string AutomaticUpdatesOption { get; set; }

        [DefaultValue("Check for updates now")]
        [German("Jetzt nach Updates suchen")]
        public string CheckForUpdatesLink { get; set; }

        /// <summary>
        /// Like every text here, this is read as C.L.LanguageMissingLink, since C.L returns this
        /// one instance. It is refreshed on a language change by the empty-name PropertyChanged
        /// above.
        /// </summary>
        [DefaultValue("Your language is missing? Help to translate")]
        [German("Ihre Sprache fehlt? Helfen Sie beim Übersetzen")]
        public string LanguageMissingLink { get; set; }
    }
}
