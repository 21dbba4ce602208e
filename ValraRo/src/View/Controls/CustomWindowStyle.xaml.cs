/*
 * A user control that draws a custom title bar for a host ShadowedWindow: content placed in it
 * goes into an inner grid, and its buttons and links minimize or close the host, open a settings
 * window, or open a PDF manual. The host must be attached once through MainWindow, which removes
 * the native window style, gives the host m_move as its move element and dims the title while the
 * window is inactive.
 */
namespace ValraRo.View.Controls {
    using ValraRo.View.Windows;
    using AbGui;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Markup;

    [Localizability(LocalizationCategory.Ignore), ContentProperty("Children")]
    public partial class CustomWindowStyle : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {

        private AbGui.ShadowedWindow m_mainWindow;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public System.Windows.Controls.UIElementCollection Children
        {
            get
            {
                // Forwarding to m_grid's collection makes XAML content (the ContentProperty) land
                // inside the grid instead of replacing the control's own layout.
                return this.m_grid.Children;
            }
        }

        public bool HasCloseBox {
            get {
                return (this.m_closeBox.Visibility != System.Windows.Visibility.Collapsed);
            }
            set {
                // False collapses the box rather than hiding it, so the getter reports true for
                // both Visible and Hidden.
                if (value) {
                    this.m_closeBox.Visibility = System.Windows.Visibility.Visible;
                    return;
                }
                this.m_closeBox.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void m_settingsLink_MouseDown(object sender, System.Windows.RoutedEventArgs e) {
            SettingsView settingsWindow = new SettingsView();
            settingsWindow.Show();
        }
        public ShadowedWindow MainWindow {
            get {
                return this.m_mainWindow;
            }
            set {
                // Only one assignment is accepted; a second throws, so the Activated and
                // Deactivated handlers are never attached twice.
                if (this.m_mainWindow != null) {
                    throw new System.Exception();
                }
                this.m_mainWindow = value;
                this.m_mainWindow.InitiResizer();
                this.m_mainWindow.WindowMoveElement = this.m_move;
                this.m_mainWindow.WindowStyle = WindowStyle.None;
                this.m_mainWindow.Deactivated += delegate(object sender, System.EventArgs e) {
                    this.m_titleColor.Opacity = 0.8;
                };
                this.m_mainWindow.Activated += delegate(object sender, System.EventArgs e) {
                    this.m_titleColor.Opacity = 1.0;
                };
            }
        }
        public CustomWindowStyle() {
            this.InitializeComponent(); 
        }
        private void MinimizeButton_MouseDown(object sender, RoutedEventArgs e)
        {
            this.m_mainWindow.WindowState = WindowState.Minimized;
        }
        private void CloseButton_MouseDown(object sender, RoutedEventArgs e)
        {
            MainWindow.Close();
        }
        private void m_documentationLink_MouseDown(object sender, RoutedEventArgs e)
        {
            // Chooses the German or English manual by language and passes its path under the
            // application base directory to Process.Start.
            if (ValraRo.Language.IsGermanStatic()) {
                Process.Start(string.Format("{0}\\{1}", AppDomain.CurrentDomain.BaseDirectory, "Manual\\ValraRo_Manual_DE.pdf"));
                return;
            }
            Process.Start(string.Format("{0}\\{1}", AppDomain.CurrentDomain.BaseDirectory, "Manual\\ValraRo_Manual_EN.pdf"));
        }
    }
}
