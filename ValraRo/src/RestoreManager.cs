/*
 * Restores the files of ToRestoreCollection into TargetFolder on a BackgroundWorker, starting as
 * soon as the collection is set. A recycle bin item is copied from its item in the bin
 * (ProcessViewModel.Instance.RecycleDictionary, keyed by its data file's path), a row paired from
 * the bin's info and data entries is recovered from its data entry under its decoded name, and
 * every other file through UndeleteWrapper.RecoverFile under its own name. A name already taken
 * in the folder gets a number, as in "report (2).txt". Each file counts its tries in
 * RestoreTryCount and keeps where it landed in NewPath. Counter counts the files tried and
 * FinishedRestoredCollection holds those that landed; both change on the thread that set the
 * collection, through its SynchronizationContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using AbSettings;
using Shell32;
using ValraRo.Model;
using ValraRo.ViewModel;

namespace ValraRo
{
    public class RestoreManager : ViewModelBase
    {
        private static string _targetFolder;
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        private SynchronizationContext _context;
        private ObservableCollection<DeletedFile> _toRestoreCollection;
        private int _counter;

        public RestoreManager()
        {
            FinishedRestoredCollection = new ObservableCollection<DeletedFile>();
            _worker.DoWork += RestoreFiles;
        }

        /// <summary>
        /// The folder restored files go to, for a screen to let the user pick; unset, it is
        /// "Restored files" in the user's documents.
        /// </summary>
        public static string TargetFolder
        {
            get { return string.IsNullOrEmpty(_targetFolder) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Restored files") : _targetFolder; }
            set { _targetFolder = value; }
        }

        public ObservableCollection<DeletedFile> ToRestoreCollection
        {
            get { return _toRestoreCollection; }
            set
            {
                if (_toRestoreCollection == value)
                {
                    return;
                }
                _toRestoreCollection = value;
                InvokePropertyChanged("ToRestoreCollection");
                if (value != null && !_worker.IsBusy)
                {
                    _context = SynchronizationContext.Current;
                    _worker.RunWorkerAsync(new List<DeletedFile>(value));
                }
            }
        }

        public int Counter
        {
            get { return _counter; }
            private set
            {
                if (_counter == value)
                {
                    return;
                }
                _counter = value;
                InvokePropertyChanged("Counter");
            }
        }

        public ObservableCollection<DeletedFile> FinishedRestoredCollection { get; private set; }

        private void RestoreFiles(object sender, DoWorkEventArgs e)
        {
            string folder = TargetFolder;
            foreach (var file in (List<DeletedFile>)e.Argument)
            {
                var restored = Restore(file, folder);
                Action done = () =>
                {
                    if (restored)
                    {
                        FinishedRestoredCollection.Add(file);
                    }
                    Counter++;
                };
                if (_context == null)
                {
                    done();
                }
                else
                {
                    _context.Send(delegate { done(); }, null);
                }
            }
        }

        private static bool Restore(DeletedFile file, string folder)
        {
            file.RestoreTryCount++;
            try
            {
                Directory.CreateDirectory(folder);
                string name = file.Path.Substring(file.Path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                string newPath = Path.Combine(folder, name);
                for (int n = 2; System.IO.File.Exists(newPath) || Directory.Exists(newPath); n++)
                {
                    newPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + " (" + n + ")" + Path.GetExtension(name));
                }

                FolderItem item;
                // Items of the bin carry no id of the engine; their data file names the item.
                if (file.DataFile != null && ProcessViewModel.Instance.RecycleDictionary.TryGetValue(file.DataFile.Path, out item))
                {
                    System.IO.File.Copy(item.Path, newPath);
                }
                else if (file.DataFile != null)
                {
                    UndeleteWrapper.RecoverFile(file.DataFile.FileId, newPath);
                }
                else
                {
                    UndeleteWrapper.RecoverFile(file.FileId, newPath);
                }

                if (!System.IO.File.Exists(newPath))
                {
                    return false;
                }
                file.NewPath = newPath;
                return true;
            }
            catch (Exception ex)
            {
                G.log(ex);
                return false;
            }
        }
    }
}
