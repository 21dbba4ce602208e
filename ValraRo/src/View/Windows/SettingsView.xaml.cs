/*
 * Code-behind for the settings window, which is owned by the application's main window. Its link
 * handlers call C.CheckForUpdates, hand the log file's directory to Helper.CreateProcess, or start
 * the translation editor from the application directory. The wait cursor is set before each
 * synchronous call and reset after it, so it shows only while the call blocks the UI thread. The
 * links' texts are no bindable properties, so they are set here and again when the language changes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using ValraRo.ViewModel;
using CalviRa;
using AbGui;
using AbSettings;

namespace ValraRo.View.Windows
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView
    {
        public SettingsView()
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            SetLinkTexts(null, EventArgs.Empty);
            C.L.CurrentLanguageChanged += SetLinkTexts;
            Closed += delegate { C.L.CurrentLanguageChanged -= SetLinkTexts; };
        }

        private void SetLinkTexts(object sender, EventArgs e)
        {
            m_checkUpdatesLink.Text = C.L.CheckForUpdatesLink;
            m_languageMissingLink.Text = C.L.LanguageMissingLink;
        }

        private void CheckUpdates(object sender, EventArgs e)
        {
            Cursor = Cursors.Wait;
            C.CheckForUpdates(false);
            Cursor = Cursors.Arrow;
        }

        private void GetLogs(object sender, EventArgs e)
        {
            Helper.CreateProcess(Path.GetDirectoryName(G.GetLogFilePath()));
        }

        private void Link_Click_Language_Missing(object sender, EventArgs e)
        {
            Cursor = Cursors.Wait;
            string path = Path.Combine(G.GetAppDirectory(), "CalviRaEditor.exe");
            // When default.lang is missing, the editor starts with the single argument default;
            // otherwise it gets that file's path, the application name and showinstructions=true.
            // The path is built by string concatenation, so GetLocalAppDataLangPath has to end
            // with a separator.
            if (!File.Exists(G.GetLocalAppDataLangPath() + "default.lang"))
            {
                System.Diagnostics.Process.Start(path, "default");
            }
            else
            {
                System.Diagnostics.Process.Start(path, "filepath=\"" + G.GetLocalAppDataLangPath() + "default.lang\" appName=\"" + G.S.AppName + "\" showinstructions=true");
            }
            Cursor = Cursors.Arrow;
        }

        private void ButtonClose_Click(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
