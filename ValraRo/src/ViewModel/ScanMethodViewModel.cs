/*
 * Collects the two scan options and, when the scan is started, copies them into the
 * ProcessViewModel singleton, where ScanViewModel reads Deepscan back. The back command simply
 * returns to the overview.
 */
using System.Windows;
using System.Windows.Input;
using ValraRo.Model;
using ValraRo.Services;
using ValraRo.View.Views;
using AbGui.FormSwitcher;
using AbSettings;

namespace ValraRo.ViewModel {
	public class ScanMethodViewModel : ViewModelBase {
		private bool _isDeepScan;
		private bool _showRecycleBin;

		public ScanMethodViewModel() {

			// The field is already false, so this assignment raises no notification.
			ShowRecycleBin = false;

			StartScanCommand = new DelegateCommand(() => {
				// Values are copied at the moment of the click; changing the checkboxes afterwards
				// has no effect on the scan.
				ProcessViewModel.Instance.Deepscan = IsDeepScan;
				ProcessViewModel.Instance.ShowRecycleBin = ShowRecycleBin;
				MainModel.Instance.FormSwitcher.ShowForm(new AdvertisingView(),MoveingTypes.FromRight);
			});

			GoBackCommand = new DelegateCommand(() => {
				MainModel.Instance.FormSwitcher.ShowForm(new Overview());
			});

		}

		public bool IsDeepScan {
			get { return _isDeepScan; }
			set {
				if (_isDeepScan == value) {
					return;
				}
				_isDeepScan = value;
				InvokePropertyChanged("IsDeepScan");
			}
		}

		public bool ShowRecycleBin {
			get { return _showRecycleBin; }
			set {
				if (_showRecycleBin == value) {
					return;
				}
				_showRecycleBin = value;
				InvokePropertyChanged("ShowRecycleBin");
			}
		}

		public ICommand StartScanCommand { get; set; }

		public ICommand GoBackCommand { get; set; }
	}
}
