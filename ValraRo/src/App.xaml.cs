/*
 * The program's start. It pushes the program's own settings into AbSettings, so G.S holds its name,
 * version and title, and moves the log to the file G names. It hands the command line to AbApi,
 * which may end the program (-uninstall). Then it makes the main window: a border-less
 * ShadowedWindow holding the CustomWindowStyle (title bar with settings, manual, minimise and
 * close; move and resize through its MainWindow), whose content area is MainModel's FormSwitcher,
 * and shows the overview in it. With automatic updates on, an update check runs in the background.
 */
using System;
using System.Linq;
using System.Windows;
using AbApi;
using AbGui;
using AbSettings;
using AbSettings.Factories;
using ValraRo.Model;
using ValraRo.View.Controls;
using ValraRo.View.Views;

namespace ValraRo
{
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // First, as every call of AbApi names the program by G.S.
            AppInformationFactory.InitializeSettings(G.LicenseType, ValraRo.Properties.Settings.Default.Properties);
            // The config cannot know the folder G keeps the log in; the first line sets log4net up.
            G.log("Starting " + G.S.ApplicationTitle + " " + G.VersionInfo);
            Log.ChangeLogFileName("RollingFileAppender", G.GetLogFilePath());

            Exception commandLineError = CommandLineApi.ExecuteCommandLineCommandsAndShutdownIfNecessary(e.Args);
            if (commandLineError != null)
            {
                G.log(commandLineError);
            }
            // Application.Shutdown only queues the end, so -uninstall itself stops the start here.
            if (e.Args.Contains("-uninstall"))
            {
                return;
            }

            var mainWindow = new ShadowedWindow
            {
                Title = G.S.ApplicationTitle,
                Width = 800,
                Height = 560,
                MinWidth = 640,
                MinHeight = 460,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            var windowStyle = new CustomWindowStyle();
            mainWindow.Content = windowStyle;
            windowStyle.MainWindow = mainWindow;
            windowStyle.Children.Add(MainModel.Instance.FormSwitcher);
            MainWindow = mainWindow;
            MainModel.Instance.FormSwitcher.ShowForm(new Overview());
            mainWindow.Show();

            if (G.AutomaticUpdatesEnabled)
            {
                C.CheckForUpdates(true);
            }
        }
    }
}
