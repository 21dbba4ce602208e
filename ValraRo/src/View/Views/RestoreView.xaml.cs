/*
 * The restore screen on a RestoreViewModel, whose RestoreManager starts restoring the chosen files
 * as the view is made. It shows the progress, the files restored and their folder, which the user
 * can open; once all are done, back goes to the scan without them and to start to the overview.
 */
using System.Windows;
using AbGui;
using ValraRo.ViewModel;

namespace ValraRo.View.Views
{
    /// <summary>
    /// Interaction logic for RestoreView.xaml
    /// </summary>
    public partial class RestoreView
    {
        public RestoreView()
        {
            DataContext = new RestoreViewModel();
            InitializeComponent();
        }

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            Helper.CreateProcess(RestoreManager.TargetFolder);
        }
    }
}
