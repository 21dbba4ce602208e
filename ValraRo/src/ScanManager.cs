/*
 * Runs the scan for deleted files. BackgroundWorker lists each drive of
 * ProcessViewModel.Instance.Drives through UndeleteWrapper, normal or deep, and keeps the files
 * that pass the type filter. DecoderBackgroundWorker then joins the recycle bin's info and data
 * entries into one row each and, when the recycle bin is to be shown, adds its items. The found
 * files go to ScanCollection and ProcessViewModel.Instance.FoundListFiles, the drives' entries to
 * FoundFileService.ScannedCollection. Collections change and properties are raised on the thread
 * that started the scan, through its SynchronizationContext as the workers' own events are, so
 * ScanCollection can be bound; without one they change on the worker. Instance is the scan of the
 * last createNewInstance, which the scan screen shows again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using AbSettings;
using ValraRo.Model;
using ValraRo.Services;
using ValraRo.ViewModel;

namespace ValraRo
{
    public class ScanManager : ViewModelBase
    {
        private SynchronizationContext _context;
        private string _filter;
        private bool _ready;
        private int _progress;
        private bool _isScanning;
        private bool _scanCanceled;
        private bool _isDecoding;
        private bool _decoderCanceled;
        private bool _isRecycleBinScanning;
        private bool _cancelRecycleScan;
        private bool _isActiveProcess;
        private int _driveCounter;
        private int _fileCounter;
        private int _fileCount;
        private int _recycleBinCounter;
        private int _recycleBinItems;

        public static ScanManager Instance { get; private set; }

        /// <summary>
        /// A scan of an earlier instance still running is asked to stop, as both fill the same
        /// shared collections.
        /// </summary>
        public static ScanManager createNewInstance()
        {
            if (Instance != null)
            {
                Instance.BackgroundWorker.CancelAsync();
                Instance.DecoderBackgroundWorker.CancelAsync();
            }
            Instance = new ScanManager();
            return Instance;
        }

        private ScanManager()
        {
            ScanCollection = new ObservableCollection<DeletedFile>();
            BackgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            BackgroundWorker.DoWork += ScanDrives;
            BackgroundWorker.RunWorkerCompleted += ScanDrivesCompleted;
            DecoderBackgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            DecoderBackgroundWorker.DoWork += DecodeAndScanRecycleBin;
            DecoderBackgroundWorker.RunWorkerCompleted += DecoderCompleted;
        }

        public ObservableCollection<DeletedFile> ScanCollection { get; private set; }

        public BackgroundWorker BackgroundWorker { get; private set; }

        public BackgroundWorker DecoderBackgroundWorker { get; private set; }

        public bool Ready { get { return _ready; } set { Set(ref _ready, value, "Ready"); } }

        public int Progress { get { return _progress; } set { Set(ref _progress, value, "Progress"); } }

        public bool IsScanning { get { return _isScanning; } set { Set(ref _isScanning, value, "IsScanning"); } }

        public bool ScanCanceled { get { return _scanCanceled; } set { Set(ref _scanCanceled, value, "ScanCanceled"); } }

        public bool IsDecoding { get { return _isDecoding; } set { Set(ref _isDecoding, value, "IsDecoding"); } }

        public bool DecoderCanceled { get { return _decoderCanceled; } set { Set(ref _decoderCanceled, value, "DecoderCanceled"); } }

        public bool IsRecycleBinScanning { get { return _isRecycleBinScanning; } set { Set(ref _isRecycleBinScanning, value, "IsRecycleBinScanning"); } }

        public bool CancelRecycleScan { get { return _cancelRecycleScan; } set { Set(ref _cancelRecycleScan, value, "CancelRecycleScan"); } }

        public bool IsActiveProcess { get { return _isActiveProcess; } set { Set(ref _isActiveProcess, value, "IsActiveProcess"); } }

        /// <summary>
        /// The place of the drive being scanned in ProcessViewModel.Instance.Drives, from 0.
        /// </summary>
        public int DriveCounter { get { return _driveCounter; } set { Set(ref _driveCounter, value, "DriveCounter"); } }

        public int FileCounter { get { return _fileCounter; } set { Set(ref _fileCounter, value, "FileCounter"); } }

        public int FileCount { get { return _fileCount; } set { Set(ref _fileCount, value, "FileCount"); } }

        public int RecycleBinCounter { get { return _recycleBinCounter; } set { Set(ref _recycleBinCounter, value, "RecycleBinCounter"); } }

        public int RecycleBinItems { get { return _recycleBinItems; } set { Set(ref _recycleBinItems, value, "RecycleBinItems"); } }

        /// <summary>
        /// Raises nothing that the scan screen answers through its dispatcher, which it takes only
        /// after this call.
        /// </summary>
        public void StartScan(bool deep)
        {
            _context = SynchronizationContext.Current;
            // The Filter getter joins FilterCollection's entries, each a list of "ext|".
            _filter = ProcessViewModel.Instance.Filter;
            var drives = new List<Drive>(ProcessViewModel.Instance.Drives ?? new ObservableCollection<Drive>());
            ScanCollection.Clear();
            ProcessViewModel.Instance.FoundListFiles.Clear();
            ProcessViewModel.Instance.RecycleDictionary.Clear();
            FoundFileService.ScannedCollection.Clear();
            FoundFileService.DecodedCollection.Clear();
            IsActiveProcess = true;
            IsScanning = true;
            BackgroundWorker.RunWorkerAsync(new object[] { drives, deep });
        }

        public void refreshScanList(ObservableCollection<DeletedFile> filesToRemove)
        {
            if (filesToRemove == null)
            {
                return;
            }
            foreach (var file in new List<DeletedFile>(filesToRemove))
            {
                RemoveFound(file);
            }
            InvokePropertyChanged("ScanCollection");
        }

        private void ScanDrives(object sender, DoWorkEventArgs e)
        {
            var drives = (List<Drive>)((object[])e.Argument)[0];
            bool deep = (bool)((object[])e.Argument)[1];
            for (int i = 0; i < drives.Count; i++)
            {
                if (BackgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                int drive = i;
                OnContext(() => DriveCounter = drive);
                var found = new List<DeletedFile>();
                foreach (var entry in UndeleteWrapper.ScanDrive(drives[i].DriveLetter, deep))
                {
                    if (!PassesFilter(entry.Path))
                    {
                        continue;
                    }
                    var size = (UInt32)Math.Min(entry.Size, UInt32.MaxValue);
                    found.Add(new DeletedFile
                    {
                        FileId = entry.FileId,
                        Path = entry.Path,
                        Size = size,
                        FileSize = FoundFileService.CalculateToSuitableSizeUnit(size),
                        IsRestorable = entry.IsRecoverable,
                        State = FoundFileService.SetState(entry.IsRecoverable)
                    });
                }
                // A cancel during the drive's scan drops what it found.
                if (BackgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                OnContext(() =>
                {
                    foreach (var file in found)
                    {
                        FoundFileService.ScannedCollection.Add(file);
                        AddFound(file);
                    }
                    Progress = (drive + 1) * 100 / drives.Count;
                    InvokePropertyChanged("ScanCollection");
                });
            }
        }

        private void ScanDrivesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsScanning = false;
            if (e.Error != null)
            {
                G.log(e.Error);
            }
            if (e.Cancelled || ScanCanceled)
            {
                ScanCanceled = true;
                Finish();
                return;
            }
            FileCount = FoundFileService.ScannedCollection.Count;
            FileCounter = 0;
            IsDecoding = true;
            DecoderBackgroundWorker.RunWorkerAsync(new List<DeletedFile>(FoundFileService.ScannedCollection));
        }

        private void DecodeAndScanRecycleBin(object sender, DoWorkEventArgs e)
        {
            var scanned = (List<DeletedFile>)e.Argument;
            for (int i = 0; i < scanned.Count; i++)
            {
                if (DecoderBackgroundWorker.CancellationPending || DecoderCanceled)
                {
                    e.Cancel = true;
                    return;
                }
                var file = scanned[i];
                var row = FoundFileService.DecodeEncryptedFilename(file);
                int counter = i + 1;
                OnContext(() =>
                {
                    ShowDecoded(file, row);
                    FileCounter = counter;
                    Progress = counter * 100 / scanned.Count;
                });
            }
            OnContext(() => IsDecoding = false);

            if (!ProcessViewModel.Instance.ShowRecycleBin || CancelRecycleScan)
            {
                return;
            }
            OnContext(() =>
            {
                RecycleBinCounter = 0;
                IsRecycleBinScanning = true;
            });
            var items = FoundFileService.GetFilesFromRecycleBin();
            OnContext(() => RecycleBinItems = items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                if (DecoderBackgroundWorker.CancellationPending || CancelRecycleScan)
                {
                    e.Cancel = true;
                    return;
                }
                var item = items[i];
                int counter = i + 1;
                OnContext(() =>
                {
                    AddFound(item);
                    InvokePropertyChanged("ScanCollection");
                    Progress = counter * 100 / items.Count;
                    RecycleBinCounter = counter;
                });
            }
        }

        private void DecoderCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                G.log(e.Error);
            }
            if (e.Cancelled && IsDecoding)
            {
                DecoderCanceled = true;
            }
            if (e.Cancelled && IsRecycleBinScanning)
            {
                CancelRecycleScan = true;
            }
            IsDecoding = false;
            // Raised even when it was false already: the scan screen writes its last state on it.
            _isRecycleBinScanning = false;
            InvokePropertyChanged("IsRecycleBinScanning");
            Finish();
        }

        private void Finish()
        {
            IsActiveProcess = false;
            Ready = true;
        }

        /// <summary>
        /// An entry given back as it is stays. A null drops it: its pair is shown already, or it has
        /// no partner. A new row takes the place of the info and data entries it joins.
        /// </summary>
        private void ShowDecoded(DeletedFile file, DeletedFile row)
        {
            if (row == file)
            {
                return;
            }
            RemoveFound(file);
            if (row != null)
            {
                RemoveFound(row.InfoFile as DeletedFile);
                RemoveFound(row.DataFile as DeletedFile);
                AddFound(row);
            }
            InvokePropertyChanged("ScanCollection");
        }

        private void AddFound(DeletedFile file)
        {
            ScanCollection.Add(file);
            ProcessViewModel.Instance.FoundListFiles.Add(file);
        }

        private void RemoveFound(DeletedFile file)
        {
            if (file == null)
            {
                return;
            }
            ScanCollection.Remove(file);
            ProcessViewModel.Instance.FoundListFiles.Remove(file);
        }

        /// <summary>
        /// As for the recycle bin: with a filter set, a file needs an extension that is one of the
        /// filter text's extensions, without its dot (here in any case). The engine's paths have
        /// backslashes.
        /// </summary>
        private bool PassesFilter(string path)
        {
            if (string.IsNullOrEmpty(_filter))
            {
                return true;
            }
            string extension = Path.GetExtension(path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1));
            return !string.IsNullOrEmpty(extension) && ("|" + _filter).IndexOf("|" + extension.Substring(1) + "|", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void OnContext(Action action)
        {
            if (_context == null)
            {
                action();
            }
            else
            {
                _context.Send(delegate { action(); }, null);
            }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            InvokePropertyChanged(propertyName);
        }
    }
}
