/*
 * Runs the scan screen: it either starts a new scan with a fresh ScanManager or reattaches to
 * ScanManager.Instance and its earlier results, then turns the manager's property changes into
 * status text, panel visibilities and command availability. ScanManagerOnPropertyChanged is the
 * central path, with one branch per property name the manager raises. The list is a filtered
 * ICollectionView over ScanManager.ScanCollection, filtered again whenever SearchString changes.
 * Commands store the selection, collection and progress in the ProcessViewModel singleton before
 * switching forms, which is how RestoreViewModel and a later ScanViewModel find them.
 */
using ValraRo.Model;
using ValraRo.Services;
using ValraRo.View.Views;
using AbGui.FormSwitcher;
using AbSettings;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ValraRo.ViewModel {
	public class ScanViewModel : ViewModelBase {

		private Visibility _isScanReady;
		private ScanManager _scanManager;
		private ICollectionView _fileCollectionView;
		private Visibility _circularProgressVisibility;
		private Visibility _cancelVisibility;
		private Visibility _showProgressVisibility;
		private bool _isSelectionActive;
		private string _subProgressText = Language.Instance.Filesareloading;
		private string _scanState = "";
		private Visibility _fileScanVisibility = Visibility.Hidden;
		private Visibility _scanVisibility = Visibility.Collapsed;
		private Visibility _rescanButtonVisibility = Visibility.Hidden;
		private Visibility _recycleBinScanVisibility = Visibility.Collapsed;
		/// <summary>
		/// Starts as the localized placeholder text; SearchForEntry treats exactly this text as "no
		/// filter".
		/// </summary>
		private string _searchString = Language.Instance.SearchStringInTextBox;
		/// <summary>
		/// Starts empty, so RecoverFilesCommand stays disabled until something is selected.
		/// </summary>
		private ObservableCollection<DeletedFile> _selectedCollection = new ObservableCollection<DeletedFile>();

		/// <summary>
		/// Captured in the constructor; RaiseCanExecuteChanged is posted through it so it runs on
		/// the thread that built this view model, whichever thread raises the manager's event.
		/// </summary>
		public Dispatcher Dispatcher;

		public ICollectionView FileCollectionView {
			get { return _fileCollectionView; }
			set {
				if (_fileCollectionView == value) {
					return;
				}
				_fileCollectionView = value;
				InvokePropertyChanged("FileCollectionView");
			}
		}

		public ScanManager ScanManager {
			get { return _scanManager; }
			set {
				if (_scanManager == value) {
					return;
				}
				_scanManager = value;
				InvokePropertyChanged("ScanManager");
			}
		}

		public string ScanState {
			get { return _scanState; }
			set {
				if (_scanState == value) {
					return;
				}
				_scanState = value;
				InvokePropertyChanged("ScanState");
			}
		}

		public string SubProgressText {
			get { return _subProgressText; }
			set {
				if (_subProgressText == value) {
					return;
				}
				_subProgressText = value;
				InvokePropertyChanged("SubProgressText");
			}
		}

		/// <summary>
		/// Any real change also makes the file-scan panel visible, even when the new value is
		/// Hidden or Collapsed.
		/// </summary>
		public Visibility IsScanReady {
			get { return _isScanReady; }
			set {
				if (_isScanReady == value) {
					return;
				}
				_isScanReady = value;
				FileScanVisibility = Visibility.Visible;
				InvokePropertyChanged("IsScanReady");
			}
		}

		public Visibility FileScanVisibility {
			get { return _fileScanVisibility; }
			set {
				if (_fileScanVisibility == value) {
					return;
				}
				_fileScanVisibility = value;
				InvokePropertyChanged("FileScanVisibility");
			}
		}

		public Visibility CircularProgressVisibility {
			get { return _circularProgressVisibility; }
			set {
				if (_circularProgressVisibility == value) {
					return;
				}
				_circularProgressVisibility = value;
				InvokePropertyChanged("CircularProgressVisibility");
			}
		}

		public Visibility ScanVisibility {
			get { return _scanVisibility; }
			set {
				if (_scanVisibility == value) {
					return;
				}
				_scanVisibility = value;
				InvokePropertyChanged("ScanVisibility");
			}
		}

		public Visibility CancelVisibility {
			get { return _cancelVisibility; }
			set {
				if (_cancelVisibility == value) {
					return;
				}
				_cancelVisibility = value;
				InvokePropertyChanged("CancelVisibility");
			}
		}

		public Visibility RescanButtonVisibility {
			get { return _rescanButtonVisibility; }
			set {
				if (_rescanButtonVisibility == value) {
					return;
				}
				_rescanButtonVisibility = value;
				InvokePropertyChanged("RescanButtonVisibility");
			}
		}

		/// <summary>
		/// Read-only view of the option stored by ScanMethodViewModel; it raises no change
		/// notification.
		/// </summary>
		public bool IsDeepScan {
			get { return ProcessViewModel.Instance.Deepscan; }
		}

		public Visibility ShowProgressVisibility {
			get { return _showProgressVisibility; }
			set {
				if (_showProgressVisibility == value) {
					return;
				}
				_showProgressVisibility = value;
				InvokePropertyChanged("ShowProgressVisibility");
			}
		}

		public Visibility RecycleBinScanVisibility {
			get { return _recycleBinScanVisibility; }
			set {
				if (_recycleBinScanVisibility == value) {
					return;
				}
				_recycleBinScanVisibility = value;
				InvokePropertyChanged("RecycleBinScanVisibility");
			}
		}

		/// <summary>
		/// Refresh runs SearchForEntry again over every item and needs FileCollectionView, which
		/// the constructor assigns.
		/// </summary>
		public string SearchString {
			get { return _searchString; }
			set {
				if (_searchString == value) {
					return;
				}
				_searchString = value;
				FileCollectionView.Refresh();
				InvokePropertyChanged("SearchString");
			}
		}

		/// <summary>
		/// Only replacing the whole collection passes through here; adding or removing items in the
		/// same collection does not re-evaluate RecoverFilesCommand.
		/// </summary>
		public ObservableCollection<DeletedFile> SelectedCollection {
			get { return _selectedCollection; }
			set {
				if (_selectedCollection == value) {
					return;
				}
				_selectedCollection = value;
				RecoverFilesCommand.RaiseCanExecuteChanged();
				InvokePropertyChanged("SelectedCollection");
			}
		}

		public bool IsSelectionActive {
			get { return _isSelectionActive; }
			set {
				if (_isSelectionActive == value) {
					return;
				}
				_isSelectionActive = value;
				InvokePropertyChanged("IsSelectionActive");
			}
		}

		public ICommand CancelScanCommand { get; set; }

		public DelegateCommand RecoverFilesCommand { get; set; }

		public ICommand GoBackCommand { get; set; }

		public DelegateCommand RescanCommand { get; set; }

		public ScanViewModel(bool forceToScan) {

			// Swapping the placeholder on a language change keeps the placeholder check in
			// SearchForEntry matching and refilters the list.
			Language.Instance.CurrentLanguageChanged += delegate {
				SearchString = Language.Instance.SearchStringInTextBox;
			};

			// A new scan runs when nothing was found earlier or when RescanCommand forces it; the
			// handler is attached before StartScan so the first changes are received.
			if (ProcessViewModel.Instance.FoundListFiles.Count == 0 || forceToScan) {
				ScanManager = ScanManager.createNewInstance();
				ScanManager.PropertyChanged += ScanManagerOnPropertyChanged;
				ScanManager.StartScan(IsDeepScan);
			}
			else {
				// Ready is set before subscribing, so this view model does not react to that
				// change; progress comes from the value RecoverFilesCommand saved.
				ScanManager = ScanManager.Instance;
				ScanManager.Ready = true;
				ScanManager.PropertyChanged += ScanManagerOnPropertyChanged;
				ScanManager.Progress = ProcessViewModel.Instance.TempSaveProgress;
				ScanState = Language.Instance.ScanStateReady;
				// This setter already shows the file-scan panel, which makes the next assignment a
				// no-op.
				IsScanReady = Visibility.Collapsed;
				FileScanVisibility = Visibility.Visible;
				CancelVisibility = Visibility.Hidden;
				RescanButtonVisibility = Visibility.Visible;
				ShowProgressVisibility = Visibility.Hidden;
			}


			Dispatcher = Dispatcher.CurrentDispatcher;

			// The default view belongs to the collection instance, so this Filter applies to every
			// binding that uses that same default view.
			FileCollectionView = CollectionViewSource.GetDefaultView(ScanManager.ScanCollection);
			FileCollectionView.Filter = SearchForEntry;

			// The three phases are checked separately, so every active one is flagged and
			// cancelled; only the file scan resets Progress to 0.
			CancelScanCommand = new DelegateCommand(() => {
				if (ScanManager.IsScanning) {
					if (ScanManager.BackgroundWorker.IsBusy) {
						ScanManager.IsScanning = false;
						ScanManager.ScanCanceled = true;
						ScanManager.BackgroundWorker.CancelAsync();
						ScanManager.Progress = 0;
					}
					CancelVisibility = Visibility.Hidden;
					RescanButtonVisibility = Visibility.Visible;
				}
				if (ScanManager.IsDecoding) {
					if (ScanManager.DecoderBackgroundWorker.IsBusy) {
						ScanManager.DecoderCanceled = true;
						ScanManager.DecoderBackgroundWorker.CancelAsync();
					}
					CancelVisibility = Visibility.Hidden;
					RescanButtonVisibility = Visibility.Visible;
				}
				// The recycle-bin phase is cancelled through the decoder worker, with its own
				// flag.
				if (ScanManager.IsRecycleBinScanning) {
					if (ScanManager.DecoderBackgroundWorker.IsBusy) {
						ScanManager.CancelRecycleScan = true;
						ScanManager.DecoderBackgroundWorker.CancelAsync();
					}
					CancelVisibility = Visibility.Hidden;
					RescanButtonVisibility = Visibility.Visible;
				}

			}, () => ScanManager.BackgroundWorker.IsBusy || ScanManager.DecoderBackgroundWorker.IsBusy);


			// Enabled only while SelectedCollection has items; the values stored here are read by
			// RestoreViewModel and by the reuse branch of a later constructor.
			RecoverFilesCommand = new DelegateCommand(() => {
				if (ScanManager.IsDecoding && ScanManager.DecoderBackgroundWorker.IsBusy) {
					ScanManager.DecoderBackgroundWorker.CancelAsync();
				}
				ProcessViewModel.Instance.FileCollectionToRestore = SelectedCollection;
				ProcessViewModel.Instance.TempSaveScanCollection = ScanManager.ScanCollection;
				ProcessViewModel.Instance.TempSaveProgress = ScanManager.Progress;

				if (ScanManager.IsDecoding && ScanManager.DecoderBackgroundWorker.IsBusy) {
					ScanManager.DecoderBackgroundWorker.CancelAsync();
				}
				// Set whether or not a recycle-bin scan runs, so a phase ending afterwards reports
				// the canceled state.
				ScanManager.CancelRecycleScan = true;
				MainModel.Instance.FormSwitcher.ShowForm(new RestoreView(),MoveingTypes.FromRight);

			}, () => SelectedCollection.Count > 0);


			// Unlike cancelling, the branches are exclusive and Progress is kept; results are
			// cleared only when nothing is running, so the next constructor finds zero files and
			// scans again.
			GoBackCommand = new DelegateCommand(() => {
				if (ScanManager.IsScanning) {
					if (ScanManager.BackgroundWorker.IsBusy) {
						ScanManager.IsScanning = false;
						ScanManager.ScanCanceled = true;
						ScanManager.BackgroundWorker.CancelAsync();
					}
					CancelVisibility = Visibility.Hidden;
					RescanButtonVisibility = Visibility.Visible;
				}
				else if (ScanManager.IsDecoding) {
					if (ScanManager.DecoderBackgroundWorker.IsBusy) {
						ScanManager.DecoderBackgroundWorker.CancelAsync();
					}
					CancelVisibility = Visibility.Hidden;
					RescanButtonVisibility = Visibility.Visible;
				}
				else {
					ProcessViewModel.Instance.FoundListFiles.Clear();
					FoundFileService.ScannedCollection.Clear();
				}

				MainModel.Instance.FormSwitcher.ShowForm(new ScanMethodView());
			});

			// Passing true forces the fresh-scan branch; the command is enabled only while no file
			// scan is running.
			RescanCommand = new DelegateCommand(() => {
				MainModel.Instance.FormSwitcher.ShowForm(new ScanView(true),MoveingTypes.FromBottom);
			}, () => (!ScanManager.IsScanning));
		}

		/// <summary>
		/// Case-insensitive substring match on the path: the search "doc" becomes "DOC" and matches
		/// "C:\DOCS\A.TXT". Items that are not DeletedFile are always hidden.
		/// </summary>
		private bool SearchForEntry(object obj) {
			DeletedFile file = obj as DeletedFile;
			if (file != null) {
				if (SearchString.Equals(Language.Instance.SearchStringInTextBox)) {
					// Every string contains the empty string, so while the placeholder is shown
					// every file with a path passes.
					return file.Path.ToUpper().Contains("");
				}
				return file.Path.ToUpper().Contains(SearchString.ToUpper());
			}
			return false;
		}

		public void refreshScanList(ObservableCollection<DeletedFile> filesToRemove) {
			ScanManager.refreshScanList(filesToRemove);
		}

		private void ScanManagerOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
			// The end of a scan: the recover command is re-evaluated, the cancel button gives way
			// to rescan, and Progress is set to 100 only when Ready is true.
			if (e.PropertyName == "Ready") {
				Dispatcher.BeginInvoke(new System.Action(() => {
					RecoverFilesCommand.RaiseCanExecuteChanged();
				}));
				// Through the IsScanReady setter this also shows the file-scan panel.
				IsScanReady = Visibility.Hidden;
				CancelVisibility = Visibility.Hidden;
				RescanButtonVisibility = Visibility.Visible;
				if (ScanManager.Ready) {
						ScanManager.Progress = 100;
				}
			}

			if (e.PropertyName == "IsActiveProcess" && !ScanManager.IsActiveProcess) {
				ShowProgressVisibility = Visibility.Collapsed;
			}

			if (e.PropertyName == "IsScanning") {
				if (ScanManager.IsScanning) {
					// DriveCounter is zero-based, so DriveCounter 1 with three drives reads "2/3".
					ScanState = Language.Instance.ScanStateScanning + " " + (ScanManager.DriveCounter + 1) + "/" + ProcessViewModel.Instance.Drives.Count;
				}
				else {
					// Once scanning stops, Rescan becomes available again and the status line is
					// cleared.
					RescanCommand.RaiseCanExecuteChanged();
					ScanState = "";
				}
			}

			if (e.PropertyName == "DriveCounter") {
				if (ScanManager.IsScanning) {
					ScanState = Language.Instance.ScanStateScanning + " " + (ScanManager.DriveCounter + 1) + "/" + ProcessViewModel.Instance.Drives.Count;
				}
				else {
					RescanCommand.RaiseCanExecuteChanged();
					ScanState = "";
				}
			}

			if (e.PropertyName == "IsDecoding") {
				Dispatcher.BeginInvoke(new System.Action(() => {
					RecoverFilesCommand.RaiseCanExecuteChanged();
				}));
				IsScanReady = Visibility.Collapsed;
				if (ScanManager.IsDecoding) {
					// The text shows how many files are decoded so far and the total, joined by
					// the localized connector.
					ScanState = Language.Instance.ScanStateDecoding + " " + ScanManager.FileCounter + Language.Instance.ProgressConnector + ScanManager.FileCount;
				}
			}



			if (e.PropertyName == "IsRecycleBinScanning") {
				Dispatcher.BeginInvoke(new System.Action(() => {
					RecoverFilesCommand.RaiseCanExecuteChanged();
				}));
				if (ScanManager.IsRecycleBinScanning) {
					FileScanVisibility = Visibility.Collapsed;
					RecycleBinScanVisibility = Visibility.Visible;
					ScanState = Language.Instance.ScanStateRecycleBinScan + " " + ScanManager.RecycleBinCounter + Language.Instance.ProgressConnector + ScanManager.RecycleBinItems;
				}
				else {
					// The result text says canceled if any of the three cancel flags is set; in
					// both cases the manager is marked Ready afterwards.
					if (!ScanManager.CancelRecycleScan && !ScanManager.DecoderCanceled && !ScanManager.ScanCanceled) {
						ScanState = Language.Instance.ScanStateReady;
					}
					else {
						ScanState = Language.Instance.ScanStateScanCanceled;
					}
					ScanManager.Ready = true;
				}
			}

			if (e.PropertyName == "FileCounter") {
				if (ScanManager.IsDecoding) {
					ScanState = Language.Instance.ScanStateDecoding + " " + ScanManager.FileCounter + Language.Instance.ProgressConnector + ScanManager.FileCount;
				}
			}

			if (e.PropertyName.Equals("RecycleBinCounter")) {
				// Example: with 5 items in the recycle bin, the counter reaching 5 sets Progress
				// to 100.
				if (ScanManager.RecycleBinCounter == ScanManager.RecycleBinItems) {
					ScanManager.Progress = 100;
				}
				ScanState = Language.Instance.ScanStateRecycleBinScan + " " + ScanManager.RecycleBinCounter + Language.Instance.ProgressConnector + ScanManager.RecycleBinItems;

			}

			if (e.PropertyName == "ScanCanceled" && ScanManager.ScanCanceled) {
				CircularProgressVisibility = Visibility.Hidden;
				SubProgressText = Language.Instance.SubProgressScanCanceled;
				ScanState = Language.Instance.ScanStateScanCanceled;
			}

			// An empty or null collection is ignored; otherwise the view is refreshed so new items
			// go through the search filter.
			if (e.PropertyName == "ScanCollection" && ScanManager.ScanCollection != null && ScanManager.ScanCollection.Count > 0) {
				Dispatcher.BeginInvoke(new System.Action(() => {
					RecoverFilesCommand.RaiseCanExecuteChanged();
				}));
				FileCollectionView.Refresh();
			}

		}
	}
}
