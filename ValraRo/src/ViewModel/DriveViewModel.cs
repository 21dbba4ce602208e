/*
 * Lets the user pick drives and file-type filters before a scan and hands both to the shared
 * ProcessViewModel.Instance. The constructor loads drives from DriveManager, copies the shared
 * filter flags into the local ones and builds the commands. DriveCheckCommand syncs SelectedDrives
 * with the CheckBoxes in DriveCheckBoxs, and the two filter commands keep "all" and the specific
 * filters apart. RegisterDrive writes drives, flags and filter strings into the shared state, then
 * moves to CustomFilterView or ScanMethodView. Filter titles start from Language.Instance and are
 * refreshed on each language change.
 */
using ValraRo.Model;
using ValraRo.Services;
using ValraRo.View.Views;
using AbGui;
using AbSettings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using AbWpfRegistration;

namespace ValraRo.ViewModel
{
    public class DriveViewModel : ViewModelBase
    {
        #region Properties
        #region Commands
        public DelegateCommand RegisterDrive { get; set; }

        public ICommand SetLimitedFilterCommand { get; set; }

        public ICommand SetUnlimitedFiltercommand { get; set; }

        public DelegateCommand DriveCheckCommand { get; set; }
        #endregion

        #region Variables
        /// <summary>
        /// Created empty here. DriveCheckCommand matches each box to a drive by comparing its
        /// Content with DriveLetter.
        /// </summary>
        private ObservableCollection<CheckBox> _driveCheckBoxs;
        private ObservableCollection<ICollectionView> _driveCollectionList;
        private ObservableCollection<Drive> _driveList;
        /// <summary>
        /// The drives ticked by the user. RegisterDrive is enabled only while this holds at least
        /// one drive.
        /// </summary>
        private ObservableCollection<Drive> _selectedDrives;
        private int _drivecounter = 0;
        private bool _isAllFilter = false;
        private bool _isMusicFilter = false;
        private bool _isPictureFilter = false;
        private bool _isDocumentFilter = false;
        private bool _isCustomFilter = false;

        /// <summary>
        /// Initial titles come from Language.Instance; the language handler in the constructor
        /// replaces them later.
        /// </summary>
        private String _allFilterTitle = Language.Instance.AllFilter;
        private String _documentFilterTitle= Language.Instance.DocumentFilter;
        private String _pictureFilterTitle = Language.Instance.PictureFilter;
        private String _musicFilterTitle = Language.Instance.MusicFilter;
        private String _customFilterTitle = Language.Instance.CustomFilter;
        #endregion

        #region Public Properties
        public ObservableCollection<CheckBox> DriveCheckBoxs
        {
            get { return _driveCheckBoxs; }
            set
            {
                if (_driveCheckBoxs == value)
                    return;
                _driveCheckBoxs = value;
                InvokePropertyChanged("DriveCheckBoxs");
            }
        }
        public ObservableCollection<ICollectionView> DriveCollectionList
        {
            get { return _driveCollectionList; }
            set
            {
                if (_driveCollectionList == value)
                    return;
                _driveCollectionList = value;
                InvokePropertyChanged("DriveCollectionList");
            }
        }
        public ObservableCollection<Drive> DriveList
        {
            get
            {
                // Creates an empty list on first read, so the getter never returns null, even
                // before the constructor assigns it.
                if (_driveList == null)
                    return _driveList = new ObservableCollection<Drive>();
                return _driveList;
            }
            set
            {
                if (_driveList == value)
                {
                    return;
                }

                _driveList = value;
                // Notifies through InvokePropertyChangedStatic rather than InvokePropertyChanged,
                // unlike the other properties.
                InvokePropertyChangedStatic("DriveList");
            }
        }
        public ObservableCollection<Drive> SelectedDrives
        {
            get { return _selectedDrives; }
            set
            {
                // The guard skips only equal non-null values, so assigning null over null still
                // runs. No change notification is raised either way.
                if (_selectedDrives != null && _selectedDrives == value)
                    return;
                _selectedDrives = value;
            }
        }
        public int DriveCounter
        {
            get { return _drivecounter; }
            set
            {
                if (_drivecounter == value)
                    return;
                _drivecounter = value;
                InvokePropertyChanged("DriveCounter");
            }
        }
        public bool IsAllFilter
        {
            get { return _isAllFilter; }
            set
            {
                if (_isAllFilter == value)
                    return;
                _isAllFilter = value;
                InvokePropertyChanged("IsAllFilter");

            }
        }
        public bool IsMusicFilter
        {
            get { return _isMusicFilter; }
            set
            {
                if (_isMusicFilter == value)
                    return;
                _isMusicFilter = value;
                InvokePropertyChanged("IsMusicFilter");
            }
        }
        public bool IsPictureFilter
        {
            get { return _isPictureFilter; }
            set
            {
                if (_isPictureFilter == value)
                    return;
                _isPictureFilter = value;
                InvokePropertyChanged("IsPictureFilter");
            }
        }
        public bool IsDocumentFilter
        {
            get { return _isDocumentFilter; }
            set
            {
                if (_isDocumentFilter == value)
                    return;
                _isDocumentFilter = value;
                InvokePropertyChanged("IsDocumentFilter");
            }
        }
        public bool IsCustomFilter
        {
            get { return _isCustomFilter; }
            set
            {
                if (_isCustomFilter == value)
                    return;
                _isCustomFilter = value;
                InvokePropertyChanged("IsCustomFilter");

            }
        }

        public String AllFilterTitle
        {
            get { return _allFilterTitle; }
            set
            {
                if (_allFilterTitle == value)
                    return;
                _allFilterTitle = value;
                InvokePropertyChanged("AllFilterTitle");
            }
        }

        public String DocumentFilterTitle
        {
            get { return _documentFilterTitle; }
            set
            {
                if (_documentFilterTitle == value)
                    return;
                _documentFilterTitle = value;
                InvokePropertyChanged("DocumentFilterTitle");
            }
        }
        public String PictureFilterTitle
        {
            get { return _pictureFilterTitle; }
            set
            {
                if (_pictureFilterTitle == value)
                    return;
                _pictureFilterTitle = value;
                InvokePropertyChanged("PictureFilterTitle");
            }
        }
        public String MusicFilterTitle
        {
            get { return _musicFilterTitle; }
            set
            {
                if (_musicFilterTitle == value)
                    return;
                _musicFilterTitle = value;
                InvokePropertyChanged("MusicFilterTitle");
            }
        }

        public String CustomFilterTitle
        {
            get { return _customFilterTitle; }
            set
            {
                if (_customFilterTitle == value)
                    return;
                _customFilterTitle = value;
                InvokePropertyChanged("CustomFilterTitle");
            }
        }
        #endregion
        #endregion

        #region Constructor
        public DriveViewModel()
        {          
            // Hook onto the language event
            G.CurrentLanguageChanged += delegate
            {
                // The handler reads titles from C.L, and each setter notifies only when a title
                // actually changed.
                AllFilterTitle = C.L.AllFilter;
                DocumentFilterTitle = C.L.DocumentFilter;
                PictureFilterTitle = C.L.PictureFilter;
                MusicFilterTitle = C.L.MusicFilter;
                CustomFilterTitle = C.L.CustomFilter;
            };

            DriveManager d = new DriveManager();
            SelectedDrives = new ObservableCollection<Drive>();
            DriveList = d.GetDriveList();
            DriveCheckBoxs = new ObservableCollection<CheckBox>();

            // Counted once here; later changes to DriveList do not update it.
            DriveCounter = DriveList.Count;

            // Local flags are only switched on here, never off. IsAllFilter is copied only when
            // one of the four specific shared flags is set. When none is set, "all" becomes the
            // default even if the shared IsAllFilter is false.
            if (ProcessViewModel.Instance.IsAudioFilter || ProcessViewModel.Instance.IsDocumentFilter || ProcessViewModel.Instance.IsImageFilter || ProcessViewModel.Instance.IsCustomFilter)
            {
                if (ProcessViewModel.Instance.IsAudioFilter)
                    IsMusicFilter = true;
                if (ProcessViewModel.Instance.IsDocumentFilter)
                    IsDocumentFilter = true;
                if (ProcessViewModel.Instance.IsImageFilter)
                    IsPictureFilter = true;
                if (ProcessViewModel.Instance.IsCustomFilter)
                    IsCustomFilter = true;
                if (ProcessViewModel.Instance.IsAllFilter)
                    IsAllFilter = true;
            }
            else
                IsAllFilter = true;

            RegisterDrive = new DelegateCommand(() =>
            {
                    // Passes the current SelectedDrives collection to the shared state.
                    ProcessViewModel.Instance.Drives = SelectedDrives;
                    // Each specific filter keeps its filter string in FilterCollection at most
                    // once. The string is added when the filter is on and the string is missing,
                    // and removed when the filter is off, so repeated visits do not pile up
                    // entries.
                    if (IsDocumentFilter)
                    {
                        ProcessViewModel.Instance.IsDocumentFilter = true;
                        if (!ProcessViewModel.Instance.FilterCollection.Contains(Filter.getFilterString(Filter.DocumentsFilter)))
                            ProcessViewModel.Instance.FilterCollection.Add(Filter.getFilterString(Filter.DocumentsFilter));
                    }
                    else
                    {
                        ProcessViewModel.Instance.IsDocumentFilter = false;
                        if (ProcessViewModel.Instance.FilterCollection.Contains(Filter.getFilterString(Filter.DocumentsFilter)))
                            ProcessViewModel.Instance.FilterCollection.Remove(Filter.getFilterString(Filter.DocumentsFilter));
                    }

                    if (IsMusicFilter)
                    {
                        
                        // Unlike the document branch, the shared IsAudioFilter is set only when
                        // the entry gets added. If the entry is already present, the flag keeps
                        // its earlier value. The picture branch below works the same way.
                        if (!ProcessViewModel.Instance.FilterCollection.Contains(Filter.getFilterString(Filter.VideoAudioFilter)))
                        {
                            ProcessViewModel.Instance.IsAudioFilter = true;
                            ProcessViewModel.Instance.FilterCollection.Add(Filter.getFilterString(Filter.VideoAudioFilter));
                        }
                    }
                    else
                    {
                        ProcessViewModel.Instance.IsAudioFilter = false;
                        if (ProcessViewModel.Instance.FilterCollection.Contains(Filter.getFilterString(Filter.VideoAudioFilter)))
                            ProcessViewModel.Instance.FilterCollection.Remove(Filter.getFilterString(Filter.VideoAudioFilter));
                    }

                    if (IsPictureFilter)
                    {                       
                        if (!ProcessViewModel.Instance.FilterCollection.Contains(Filter.getFilterString(Filter.imagesFilter)))
                        {
                            ProcessViewModel.Instance.IsImageFilter = true;
                            ProcessViewModel.Instance.FilterCollection.Add(Filter.getFilterString(Filter.imagesFilter));
                        }                   
                    }
                    else
                    {
                        ProcessViewModel.Instance.IsImageFilter = false;
                        if (ProcessViewModel.Instance.FilterCollection.Contains(Filter.getFilterString(Filter.imagesFilter)))
                            ProcessViewModel.Instance.FilterCollection.Remove(Filter.getFilterString(Filter.imagesFilter));
                    }

                    // The "all" choice adds no filter string; only the flag is passed on.
                    ProcessViewModel.Instance.IsAllFilter = IsAllFilter;

                    // With a custom filter, the custom entry is left in FilterCollection unchanged
                    // here and CustomFilterView comes next. Without one, the entry built from the
                    // current CustomFilterStrings is removed before going to ScanMethodView.
                    if (IsCustomFilter)
                    {
                        ProcessViewModel.Instance.IsCustomFilter = true;
                        MainModel.Instance.FormSwitcher.ShowForm(new CustomFilterView());
                    }

                    else
                    {
                        ProcessViewModel.Instance.IsCustomFilter = false;
                        if (ProcessViewModel.Instance.FilterCollection.Contains(Filter.getFilterString(ProcessViewModel.Instance.CustomFilterStrings)))
                        {
                            ProcessViewModel.Instance.FilterCollection.Remove(Filter.getFilterString(ProcessViewModel.Instance.CustomFilterStrings));
                        }
                        MainModel.Instance.FormSwitcher.ShowForm(new ScanMethodView());
                    }



            },
            () =>
            {
                // Re-evaluated only when RaiseCanExecuteChanged runs, which DriveCheckCommand does
                // after each sync.
                if (SelectedDrives.Count > 0)
                    return true;
                return false;
            });

            DriveCheckCommand = new DelegateCommand(() =>
            {
                    // Compares every drive with every checkbox, adding a checked drive once and
                    // removing an unchecked one. A checkbox whose IsChecked is null leaves its
                    // drive as it was, and a drive with no matching checkbox keeps its current
                    // state.
                    foreach (Drive item in DriveList)
                    {
                        foreach (CheckBox checkbox in DriveCheckBoxs)
                        {
                            if (checkbox.Content.Equals(item.DriveLetter) && checkbox.IsChecked == true)
                            {
                                if (SelectedDrives.Contains(item))
                                    continue;
                                SelectedDrives.Add(item);
                            }
                            else if (checkbox.Content.Equals(item.DriveLetter) && checkbox.IsChecked == false)
                            {
                                if (SelectedDrives.Contains(item))
                                    SelectedDrives.Remove(item);
                            }
                        }
                    }
                    // Needed because changes to SelectedDrives do not refresh RegisterDrive on
                    // their own.
                    RegisterDrive.RaiseCanExecuteChanged();
            });


            // Always ends with only "all" on: the four specific flags are cleared, and the second
            // check then sets IsAllFilter if it was off. Example: Music and Picture on, All off,
            // so all four are cleared and All is set true.
            SetUnlimitedFiltercommand = new DelegateCommand(() =>
            {
                if (IsCustomFilter || IsDocumentFilter || IsMusicFilter || IsPictureFilter)
                {
                    IsCustomFilter = false;
                    IsDocumentFilter = false;
                    IsMusicFilter = false;
                    IsPictureFilter = false;
                }
                if (!IsAllFilter && !IsCustomFilter && !IsDocumentFilter && !IsMusicFilter && !IsPictureFilter)
                    IsAllFilter = true;
            });
            // Keeps "all" and the specific filters apart without ever leaving all five off. Any
            // specific flag clears All, and if no flag is on, All comes back. Example: Music on
            // while All is on, so running it clears All; with every flag off, running it sets All.
            SetLimitedFilterCommand = new DelegateCommand(() =>
            {
                if (IsCustomFilter || IsDocumentFilter || IsMusicFilter || IsPictureFilter)
                    IsAllFilter = false; 
                if (!IsAllFilter && !IsCustomFilter && !IsDocumentFilter && !IsMusicFilter && !IsPictureFilter)
                    IsAllFilter = true;
            });
        }
        #endregion
    }
}
