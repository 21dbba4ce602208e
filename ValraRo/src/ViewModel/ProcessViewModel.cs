/*
 * Holds the shared state of the restore screens in one lazily created instance: drives, scan
 * options, type filters, found files, files picked for restore, recycle bin items and save
 * progress. Each settable property stores a new value only when it differs by equality, which is
 * reference equality for collections and arrays, and then raises a change notification with its
 * own name through InvokePropertyChanged. The Filter getter builds its text from FilterCollection
 * on every read. ResetViewModel drops the instance, so the next Instance read builds a new one
 * with fresh collections.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ValraRo.Model;
using ValraRo.Properties;
using AbSettings;
using Shell32;

namespace ValraRo.ViewModel
{
    public class ProcessViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for the shared instance; it is null until Instance is first read, and
        /// again after ResetViewModel.
        /// </summary>
        private static ProcessViewModel _instance;

        public static ProcessViewModel Instance
        {
            // Creates the instance on the first read while the field is null, then returns that
            // same object on every later read.
            get { return _instance ?? (_instance = new ProcessViewModel()); }
            // Assigning replaces the shared instance outright; being static, it raises no change
            // notification, unlike the instance properties below.
            set
            {
                if (_instance == value) return;
                _instance = value;
            }
        }

        /// <summary>
        /// Private, so objects come only through Instance. Only FoundListFiles,
        /// TempSaveScanCollection and RecycleDictionary get new empty objects here; Drives and
        /// FileCollectionToRestore stay null until assigned.
        /// </summary>
        private ProcessViewModel()
        {
            FoundListFiles = new ObservableCollection<DeletedFile>();
            TempSaveScanCollection = new ObservableCollection<DeletedFile>();
            RecycleDictionary = new Dictionary<string, FolderItem>();
        }


        private ObservableCollection<Drive> _drives;
        /// <summary>
        /// Notifies only when a different collection object is assigned; adding or removing items
        /// is reported by the collection itself, not through Drives.
        /// </summary>
        public ObservableCollection<Drive> Drives
        {
            get { return _drives; }
            set
            {
                if (_drives == value) return;
                _drives = value;
                InvokePropertyChanged("Drives");
            }
        }

        /// <summary>
        /// Holds the text that GetFilter builds; setting Filter writes it directly.
        /// </summary>
        private string _filter;
        public string Filter
        {
            get
            {
                // A read does not just return _filter: it goes through GetFilter, which builds
                // _filter anew, and it raises no notification.
                return GetFilter();
            }
            set
            {
                // Compares against the stored text, which after any read is the FilterCollection
                // entries joined.
                if (_filter == value) return;
                _filter = value;
                InvokePropertyChanged("Filter");
            }
        }

        private bool _deepscan;
        public bool Deepscan
        {
            get { return _deepscan; }
            set
            {
                if (_deepscan == value) return;
                _deepscan = value;
                InvokePropertyChanged("Deepscan");
            }
        }

        private bool _showRecycleBin;
        public bool ShowRecycleBin
        {
            get { return _showRecycleBin; }
            set
            {
                if (_showRecycleBin == value) return;
                _showRecycleBin = value;
                InvokePropertyChanged("ShowRecycleBin");
            }
        }

        /// <summary>
        /// Created at field initialisation, so it is not null unless set to null; if it were null,
        /// the next Filter read would throw when GetFilter enumerates it.
        /// </summary>
        private ObservableCollection<string> _filterCollection = new ObservableCollection<string>();

        public ObservableCollection<string> FilterCollection
        {
            get { return _filterCollection; }
            set
            {
                if (_filterCollection == value) return;
                _filterCollection = value;
                InvokePropertyChanged("FilterCollection");
            }
        }

        /// <summary>
        /// Maps string keys to Shell32 FolderItem objects; adding entries raises no notification,
        /// only assigning a different dictionary does.
        /// </summary>
        private Dictionary<string, FolderItem> _recycleDictionary;
        public Dictionary<string, FolderItem> RecycleDictionary
        {
            get { return _recycleDictionary; }
            set
            {
                if (_recycleDictionary == value) return;
                _recycleDictionary = value;
                InvokePropertyChanged("RecycleDictionary");
            }
        }

        private ObservableCollection<DeletedFile> _tempSaveScanCollection;
        public ObservableCollection<DeletedFile> TempSaveScanCollection
        {
            get { return _tempSaveScanCollection; }
            set
            {
                if (_tempSaveScanCollection == value) return;
                _tempSaveScanCollection = value;
                InvokePropertyChanged("TempSaveScanCollection");
            }
        }

        /// <summary>
        /// Setting the same number again raises nothing, so a bound progress display updates only
        /// on real changes.
        /// </summary>
        private int _tempSaveProgress;
        public int TempSaveProgress
        {
            get { return _tempSaveProgress; }
            set
            {
                if (_tempSaveProgress == value) return;
                _tempSaveProgress = value;
                InvokePropertyChanged("TempSaveProgress");
            }
        }

        private ObservableCollection<DeletedFile> _fileCollectionToRestore;
        public ObservableCollection<DeletedFile> FileCollectionToRestore
        {
            get { return _fileCollectionToRestore; }
            set
            {
                if (_fileCollectionToRestore == value) return;
                _fileCollectionToRestore = value;
                InvokePropertyChanged("FileCollectionToRestore");
            }
        }

        private ObservableCollection<DeletedFile> _foundListFiles;
        public ObservableCollection<DeletedFile> FoundListFiles
        {
            get { return _foundListFiles; }
            set
            {
                if (_foundListFiles == value) return;
                _foundListFiles = value;
                InvokePropertyChanged("FoundListFiles");
            }  
        }
       
        private bool _isAllFilter;

        /// <summary>
        /// These flags notify independently; nothing in this class keeps them exclusive or feeds
        /// them into Filter.
        /// </summary>
        public bool IsAllFilter
        {
            get { return _isAllFilter; }
            set
            {
                if (_isAllFilter == value) return;
                _isAllFilter = value;
                InvokePropertyChanged("IsAllFilter");
            }
        }

        private bool _isCustomFilter;
        public bool IsCustomFilter
        {
            get { return _isCustomFilter; }
            set
            { 
                if(_isCustomFilter == value) return;
                _isCustomFilter = value;
                InvokePropertyChanged("IsCustomFilter");
            }
        }

        private bool _isAudioFilter;
        public bool IsAudioFilter
        {
            get { return _isAudioFilter; }
            set
            {
                if (_isAudioFilter == value) return;
                _isAudioFilter = value;
                InvokePropertyChanged("IsAudioFilter");
            }
        }

        /// <summary>
        /// Compared by reference in the setter, so changing elements of the current array and
        /// assigning it back raises no notification; only a new array does.
        /// </summary>
        private string[] _customFilterStrings = {""};
        public string[] CustomFilterStrings
        {
            get { return _customFilterStrings; }
            set
            {
                if (_customFilterStrings == value) return;
                _customFilterStrings = value;
                InvokePropertyChanged("CustomFilterStrings");
            }
        }
        
        private bool _isImageFilter;
        public bool IsImageFilter
        {
            get { return _isImageFilter; }
            set
            {
                if (_isImageFilter == value) return;
                _isImageFilter = value;
                InvokePropertyChanged("IsImageFilter");
            }
        }

        private bool _isDocumentFilter;
        public bool IsDocumentFilter
        {
            get { return _isDocumentFilter; }
            set
            {
                if (_isDocumentFilter == value) return;
                _isDocumentFilter = value;
                InvokePropertyChanged("IsDocumentFilter");
            }
        }

        /// <summary>
        /// Joins every FilterCollection entry, in collection order, and stores the result in
        /// _filter. With entries "A" and "B", every read returns "AB". With an empty collection it
        /// returns null.
        /// </summary>
        private string GetFilter()
        {
            _filter = null;
            foreach (string filter in FilterCollection)
                _filter += filter;

            return _filter;
        }
        
        public void ResetViewModel()
        {
            // Only clears the static field; code still holding the old object keeps its state,
            // while the next Instance read builds a new one.
            _instance = null;
        }
    }
}
