/*
 * The scan screen on a ScanViewModel, which starts the scan or shows the last one again. The list's
 * selection goes to the view model's SelectedCollection as a new collection on every change, so the
 * recover command hears of it. The second constructor is the way back from the restore screen: the
 * files restored there leave the list through refreshScanList.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValraRo.Model;
using ValraRo.ViewModel;

namespace ValraRo.View.Views
{
    /// <summary>
    /// Interaction logic for ScanView.xaml
    /// </summary>
    public partial class ScanView
    {
        private readonly ScanViewModel _viewModel;

        public ScanView(bool forceToScan)
        {
            _viewModel = new ScanViewModel(forceToScan);
            DataContext = _viewModel;
            InitializeComponent();
        }

        public ScanView(bool forceToScan, ObservableCollection<DeletedFile> restored)
            : this(forceToScan)
        {
            _viewModel.refreshScanList(restored);
        }

        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.SelectedCollection = new ObservableCollection<DeletedFile>(m_fileList.SelectedItems.Cast<DeletedFile>());
        }

        // The search box shows its hint as its text; it makes room when the user goes into it.
        private void Search_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SearchString == C.L.SearchStringInTextBox)
            {
                _viewModel.SearchString = "";
            }
        }
    }
}
