/*
 * A plain stand-in for the advertising slot the scan method passes through: it shows a line of text
 * and goes on to a new scan when the user continues. No advertising is shown or fetched.
 */
using System.Windows;
using AbGui.FormSwitcher;
using ValraRo.Model;

namespace ValraRo.View.Views
{
    /// <summary>
    /// Interaction logic for AdvertisingView.xaml
    /// </summary>
    public partial class AdvertisingView
    {
        public AdvertisingView()
        {
            InitializeComponent();
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            MainModel.Instance.FormSwitcher.ShowForm(new ScanView(true), MoveingTypes.FromRight);
        }
    }
}
