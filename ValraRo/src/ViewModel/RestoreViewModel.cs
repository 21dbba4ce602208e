/*
 * Shows the restore screen for the files chosen on the scan screen and switches it to a finished
 * state once restoring is done. The constructor builds a RestoreManager over the shared
 * ProcessViewModel.Instance.FileCollectionToRestore and records how many files that collection
 * held at that moment. RestoreManagerOnPropertyChanged compares the manager's Counter with that
 * count on every change and flips IsTransfering and the two visibilities when they match. The
 * commands lead back to the scan screen, passing the manager's finished collection, or reset the
 * shared state and return to the overview.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ValraRo.Model;
using ValraRo.Services;
using ValraRo.View.Views;
using AbGui.FormSwitcher;
using AbSettings;

namespace ValraRo.ViewModel {
	public class RestoreViewModel : ViewModelBase
	{
		/// <summary>
		/// Number of files to restore, taken once in the constructor; later changes to the shared
		/// collection do not update it.
		/// </summary>
		private int FileRecoveryCounter;
		private DeletedFile _selectedFile = new DeletedFile();
		private RestoreManager _restoreManager;
		private bool _isTransfering;
		private Visibility _transferVisibility;
		private Visibility _readyVisibility = Visibility.Collapsed;

		public RestoreViewModel()
		{
			IsTransfering = true;
			RestoreManager = new RestoreManager()
			{
				ToRestoreCollection = ProcessViewModel.Instance.FileCollectionToRestore
			};
			// Example: three selected files give 3, so the screen turns ready when
			// RestoreManager.Counter reaches 3.
			FileRecoveryCounter = ProcessViewModel.Instance.FileCollectionToRestore.Count;

			// Progress is observed only through this subscription; nothing else here ends the
			// transfer state.
			RestoreManager.PropertyChanged += RestoreManagerOnPropertyChanged;

			GoBackCommand = new DelegateCommand(() =>
			{
				// The already restored files go to the scan screen together with false, which is
				// also the flag ScanViewModel reads as "do not force a new scan".
				MainModel.Instance.FormSwitcher.ShowForm(new ScanView(false, RestoreManager.FinishedRestoredCollection));
			});

			GoToStartCommand = new DelegateCommand(() =>
			{
				// Shared scan and selection state is cleared before the overview appears, so a
				// later scan starts from nothing.
				ProcessViewModel.Instance.ResetViewModel();
				MainModel.Instance.FormSwitcher.ShowForm(new Overview());
			});

		}

		public RestoreManager RestoreManager
		{
			get { return _restoreManager; }
			set
			{
				if (_restoreManager == value)
				{
					return;
				}
				_restoreManager = value;
				InvokePropertyChanged("RestoreManager");
			}
		}

		public DeletedFile SelectedFile
		{
			get { return _selectedFile; }
			set
			{
				if (_selectedFile == value)
				{
					return;
				}
				_selectedFile = value;
				InvokePropertyChanged("SelectedFile");
			}
		}

		public bool IsTransfering
		{
			get { return _isTransfering; }
			set
			{
				if (_isTransfering == value)
				{
					return;
				}
				_isTransfering = value;
				InvokePropertyChanged("IsTransfering");
			}
		}

		public Visibility TransferVisibility
		{
			get { return _transferVisibility; }
			set
			{
				if (_transferVisibility == value)
				{
					return;
				}
				_transferVisibility = value;
				InvokePropertyChanged("TransferVisibility");
			}
		}

		public Visibility ReadyVisibility
		{
			get { return _readyVisibility; }
			set
			{
				if (_readyVisibility == value)
				{
					return;
				}
				_readyVisibility = value;
				InvokePropertyChanged("ReadyVisibility");
			}
		}


		public ICommand GoBackCommand { get; set; }

		public ICommand GoToStartCommand { get; set; }

		/// <summary>
		/// Reacts only to "Counter" and only when it equals FileRecoveryCounter, so an overshoot
		/// past the count would not switch the screen.
		/// </summary>
		private void RestoreManagerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Counter" && FileRecoveryCounter == RestoreManager.Counter)
			{
				IsTransfering = false;
				TransferVisibility = Visibility.Hidden;
				ReadyVisibility = Visibility.Visible;
			}
		}
	}
}
