/*
 * ValraRo's scan and restore under Mono: drives scanned through ScanManager on the undelete engine's stand-in
 * (VALRARO_UNDELETE_ROOT), recycle bin entries paired, the recycle bin listed on the Shell32
 * stand-in (VALRARO_TRASH), chosen rows restored through RestoreManager, and the drive list, size
 * text and XML helpers these rest on. ProcessViewModel is set as the screens set it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using AbSettings;
using Shell32;
using ValraRo;
using ValraRo.Model;
using ValraRo.Services;
using ValraRo.ViewModel;
using Xunit;
using IOFile = System.IO.File;

namespace Tests.ValraRo
{
    /// <summary>
    /// The "ValraRo" collection keeps these tests from running in parallel with others in it, since
    /// they share environment variables, RestoreManager.TargetFolder and the ProcessViewModel
    /// singleton.
    /// </summary>
    [Collection("ValraRo")]
    public class ScanRestoreTests : IDisposable
    {
        // An info entry: 24 bytes before the original path in UTF-16, 68 bytes in all.
        private static readonly byte[] Info = new byte[24].Concat(Encoding.Unicode.GetBytes(@"C:\Users\x\report.txt" + "\0")).ToArray();
        // The newer format: version 2, and the name's length in characters before the name.
        private static readonly byte[] Info2 = BitConverter.GetBytes(2L).Concat(new byte[16]).Concat(BitConverter.GetBytes(19))
            .Concat(Encoding.Unicode.GetBytes(@"C:\Users\x\new.txt" + "\0")).ToArray();

        /// <summary>
        /// Each test instance gets its own folder holding drives, trash and restored, and Dispose
        /// deletes it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valraro-scan-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// This is static, so the fill runs once per test process rather than once per test.
        /// </summary>
        private static bool _languageFilled;

        /// <summary>
        /// The drive root and the trash are pointed at this test's folders before anything scans.
        /// FoundFileService's static collections are emptied because they would otherwise keep an
        /// earlier test's results.
        /// </summary>
        public ScanRestoreTests()
        {
            FillLanguage();
            Environment.SetEnvironmentVariable(UndeleteWrapper.RootVariable, Path.Combine(_dir, "drives"));
            Environment.SetEnvironmentVariable(Shell.TrashVariable, Path.Combine(_dir, "trash"));
            RestoreManager.TargetFolder = Path.Combine(_dir, "restored");
            ProcessViewModel.Instance.ResetViewModel();
            FoundFileService.ScannedCollection.Clear();
            FoundFileService.DecodedCollection.Clear();
        }

        /// <summary>
        /// Clearing the variables and TargetFolder keeps later tests from reaching this test's
        /// deleted folder.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable(UndeleteWrapper.RootVariable, null);
            Environment.SetEnvironmentVariable(Shell.TrashVariable, null);
            RestoreManager.TargetFolder = null;
            ProcessViewModel.Instance.ResetViewModel();
            // Where FoundFileService recovers an info entry to read its name.
            IOFile.Delete(new DirectoryInfo(Path.GetTempPath()).FullName + "\\$IAB12.txt");
            // File.Delete does nothing for a missing file, so these run even when the test wrote
            // no info entry.
            IOFile.Delete(new DirectoryInfo(Path.GetTempPath()).FullName + "\\$ICD34.txt");
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        // The states come from ValraRo's Language, filled once under the program's name as the
        // program sets it. Here the name is the tests' own, G's files go to a temp folder (Mono's
        // app data folders follow XDG_DATA_HOME and XDG_CONFIG_HOME), and G's state is dropped.
        private static void FillLanguage()
        {
            if (_languageFilled)
            {
                return;
            }
            // The app name and both XDG variables are saved so the finally restores them whether
            // the first read passes or fails.
            string appName = G.S.AppName;
            string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string home = Path.Combine(Path.GetTempPath(), "valraro-language-" + Guid.NewGuid().ToString("N"));
            G.S.AppName = "ValraRoScanTests";
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
            try
            {
                // Reading a state builds Language.Instance under the temporary name. The flag is
                // set only after that succeeds, so a failure is retried by the next test.
                Assert.NotNull(Language.Instance.RecoverableState);
                _languageFilled = true;
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                G.S.AppName = appName;
                // G's fields are emptied so nothing tied to the temporary folder outlives its
                // deletion, while Language.Instance and its texts stay for the tests to read as
                // states.
                G.Sk = null;
                G.CalviRa = null;
                typeof(G).GetField("s_language", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                if (Directory.Exists(home))
                {
                    Directory.Delete(home, true);
                }
            }
        }

        /// <summary>
        /// Parent folders are created first; relative paths use "/", which Path.Combine keeps.
        /// </summary>
        private void Put(string relative, byte[] content)
        {
            string path = Path.Combine(_dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            IOFile.WriteAllBytes(path, content);
        }

        private void Put(string relative, string text)
        {
            Put(relative, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The entry follows the freedesktop trash layout: the content goes under files and an info
        /// file under info records the original Path.
        /// </summary>
        private void Trash(string name, string originalPath, string text)
        {
            Put("trash/files/" + name, text);
            Put("trash/info/" + name + ".trashinfo", "[Trash Info]\nPath=" + originalPath + "\nDeletionDate=2024-01-02T03:04:05\n");
        }

        private string Read(string relative)
        {
            return IOFile.ReadAllText(Path.Combine(_dir, relative));
        }

        // The overview's drives and type filter, the scan method's choices, then the scan screen's start.
        private static ScanManager Scan(bool deep, string filter, bool showRecycleBin, Action<ScanManager, string> onChange = null)
        {
            var process = ProcessViewModel.Instance;
            // The drive list is the folders under drives at this moment, so a test must put its
            // files before scanning.
            process.Drives = new DriveManager().GetDriveList();
            // A non-null filter is added to whatever FilterCollection already holds.
            if (filter != null)
            {
                process.FilterCollection.Add(filter);
            }
            process.Deepscan = deep;
            process.ShowRecycleBin = showRecycleBin;

            var scan = ScanManager.createNewInstance();
            var ready = new ManualResetEventSlim();
            // The handler is attached before StartScan so no Ready change is missed, and it passes
            // each property name to onChange first so a test can cancel at a chosen point.
            scan.PropertyChanged += (s, e) =>
            {
                if (onChange != null)
                {
                    onChange(scan, e.PropertyName);
                }
                if (e.PropertyName == "Ready" && scan.Ready)
                {
                    ready.Set();
                }
            };
            scan.StartScan(process.Deepscan);
            // A scan that never becomes Ready fails after 30 seconds instead of hanging the run.
            Assert.True(ready.Wait(30000));
            return scan;
        }

        [Theory]
        [InlineData(false, null, @"C:\docs\a.txt|C:\docs\b.docx")]
        [InlineData(true, null, @"C:\docs\a.txt|C:\docs\b.docx|C:\empty.txt")]
        [InlineData(true, "txt|", @"C:\docs\a.txt|C:\empty.txt")]
        public void ScanListsTheDeletedFilesOfTheDrives(bool deep, string filter, string expected)
        {
            Put("drives/C/docs/a.txt", new byte[1536]);
            Put("drives/C/docs/b.docx", "0123456789");
            Put("drives/C/empty.txt", new byte[0]);

            // A quick scan lists only files with content, a deep scan also lists empty.txt, and
            // the filter "txt|" leaves out b.docx. The folder C becomes "C:\" in each path.
            var scan = Scan(deep, filter, false);

            Assert.Equal(expected, string.Join("|", scan.ScanCollection.Select(f => f.Path)));
            Assert.Equal(scan.ScanCollection, ProcessViewModel.Instance.FoundListFiles);
            var first = scan.ScanCollection.First();
            var last = scan.ScanCollection.Last();
            // a.txt's 1536 bytes are 1.5 KB, rounded down to "1 KB".
            Assert.Equal("1 KB " + Language.Instance.RecoverableState, first.FileSize + " " + first.State);
            if (deep)
            {
                // In a deep scan the last row is the 0-byte empty.txt, marked not recoverable.
                Assert.Equal("0 byte " + Language.Instance.NotRecoverableState, last.FileSize + " " + last.State);
            }
            // Once Ready, the cancel, scanning and active flags are all false.
            Assert.False(scan.ScanCanceled || scan.IsScanning || scan.IsActiveProcess);
        }

        [Fact]
        public void ScanTakesTheFilterChosenNow_ByWholeExtensions()
        {
            Put("drives/C/table.csv", "1,2");
            Put("drives/C/Program.cs", "class P {}");
            Put("drives/C/pic.png", "png");
            Put("drives/C/song.mp3", "mp3");

            var documents = Scan(false, Filter.getFilterString(Filter.DocumentsFilter), false);
            // Program.cs is left out even though "cs" begins "csv", so extensions are compared
            // whole.
            Assert.Equal(new[] { @"C:\table.csv" }, documents.ScanCollection.Select(f => f.Path));

            // Back to the overview: documents unticked, pictures and music ticked.
            ProcessViewModel.Instance.FilterCollection.Clear();
            // The documents filter is gone and images are added, so the second scan uses images
            // plus the video and audio filter that Scan adds.
            ProcessViewModel.Instance.FilterCollection.Add(Filter.getFilterString(Filter.imagesFilter));
            var media = Scan(false, Filter.getFilterString(Filter.VideoAudioFilter), false);
            // The result is sorted because the shown code sets no order between the two types.
            Assert.Equal(new[] { @"C:\pic.png", @"C:\song.mp3" }, media.ScanCollection.Select(f => f.Path).OrderBy(p => p));
        }

        // The scan screen writes "Scan finished" or "Scan canceled" only when IsRecycleBinScanning
        // turns false, also for a scan without the recycle bin and after a cancel while decoding.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ScanScreenIsToldTheScanEnded(bool cancelWhileDecoding)
        {
            Put("drives/C/a.txt", "a");
            Put("drives/C/b.txt", "b");
            var names = new List<string>();

            // Every property name is recorded; in the cancel case the decoder is cancelled once
            // FileCounter reaches 1, partway through the two files.
            var scan = Scan(false, null, false, (s, name) =>
            {
                names.Add(name);
                if (cancelWhileDecoding && name == "FileCounter" && s.FileCounter == 1)
                {
                    s.DecoderBackgroundWorker.CancelAsync();
                }
            });

            Assert.Equal(cancelWhileDecoding, scan.DecoderCanceled);
            // The property raised just before the last IsActiveProcess must be
            // IsRecycleBinScanning, even though the recycle bin is not scanned.
            Assert.Equal("IsRecycleBinScanning", names[names.LastIndexOf("IsActiveProcess") - 1]);
            Assert.False(scan.IsRecycleBinScanning);
        }

        [Fact]
        public void CancelStopsTheScan()
        {
            Put("drives/C/a.txt", "a");
            Put("drives/D/b.txt", "b");

            // As the scan screen's cancel does, once the first drive's files are listed.
            var scan = Scan(false, null, true, (s, name) =>
            {
                if (name == "ScanCollection")
                {
                    s.BackgroundWorker.CancelAsync();
                }
            });

            Assert.True(scan.ScanCanceled);
            Assert.Equal(new[] { @"C:\a.txt" }, scan.ScanCollection.Select(f => f.Path));
            Assert.Equal(0, scan.FileCount);
        }

        [Fact]
        public void RecycleBinEntriesArePairedIntoOneRow()
        {
            Put("drives/C/$Recycle.Bin/S-1/$IAB12.txt", Info);
            Put("drives/C/$Recycle.Bin/S-1/$RAB12.txt", "hello report");
            Put("drives/C/$Recycle.Bin/S-1/$IZZ99.txt", Info);
            Put("drives/C/$Recycle.Bin/S-1/$RQQ1.", "dot");
            Put("drives/C/$Recycle.Bin/S-1/$ICD34.txt", Info2);
            Put("drives/C/$Recycle.Bin/S-1/$RCD34.txt", "new");
            Put("drives/C/notes.txt", "plain");

            var scan = Scan(false, null, false);

            Assert.Equal(new[] { @"C:\$Recycle.Bin\S-1\$RQQ1.", @"C:\Users\x\new.txt", @"C:\Users\x\report.txt", @"C:\notes.txt" },
                scan.ScanCollection.Select(f => f.Path).OrderBy(p => p, StringComparer.Ordinal));
            var row = scan.ScanCollection.Single(f => f.InRecycleBin && f.Path.EndsWith("report.txt"));
            Assert.Equal(@"C:\Users\x\report.txt", row.Path);
            // Size is the info entry's 68 bytes, while FileSize is the 12 bytes of "hello report"
            // in the data file.
            Assert.Equal(68u, row.Size);
            Assert.Equal("12 byte", row.FileSize);
            Assert.Equal(@"C:\$Recycle.Bin\S-1\$RAB12.txt", row.DataFile.Path);
        }

        [Theory]
        [InlineData(null, "/home/u/notes|/home/u/pic.png|/home/u/docs/report.docx")]
        [InlineData("pngx|docx|", "/home/u/docs/report.docx")]
        public void RecycleBinIsListed(string filter, string expected)
        {
            Trash("report.docx", "/home/u/docs/report.docx", "words");
            Trash("notes", "/home/u/notes", "n");
            Trash("pic.png", "/home/u/pic.png", "png");

            // With a null filter all three entries are listed; "pngx|docx|" keeps only
            // report.docx, since "pngx" does not match "png".
            var scan = Scan(false, filter, true);

            Assert.Equal(expected, string.Join("|", scan.ScanCollection.Select(f => f.Path)));
            // The dictionary's keys are the rows' data file paths, in row order.
            Assert.Equal(scan.ScanCollection.Select(f => f.DataFile.Path), ProcessViewModel.Instance.RecycleDictionary.Keys);
            Assert.All(scan.ScanCollection, f => Assert.Equal(Language.Instance.RecycleBinState, f.State));
            Assert.Equal(scan.RecycleBinItems, scan.RecycleBinCounter);
        }

        [Fact]
        public void RestorePutsTheChosenFilesIntoTheTargetFolder()
        {
            Put("drives/C/docs/a.txt", "plain a");
            Put("drives/C/$Recycle.Bin/S-1/$IAB12.txt", Info);
            Put("drives/C/$Recycle.Bin/S-1/$RAB12.txt", "hello report");
            Put("drives/C/other.txt", "other");
            Trash("pic.png", "/home/u/pic.png", "png bytes");
            // Both entries came from the same original path, so their restored names clash.
            Trash("pic.2.png", "/home/u/pic.png", "later png"); // deleted again from the same place
            // An existing a.txt in the target folder forces a new name.
            Put("restored/a.txt", "older a");
            var scan = Scan(false, null, true);
            // The chosen rows are a.txt, the report pair and both pictures, everything but
            // other.txt.
            var chosen = new ObservableCollection<DeletedFile>(scan.ScanCollection.Where(f => f.Path != @"C:\other.txt"));

            var restore = new RestoreManager();
            var done = new ManualResetEventSlim();
            restore.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Counter" && restore.Counter == chosen.Count)
                {
                    done.Set();
                }
            };
            // Setting the collection starts the restore, so the handler is attached first.
            restore.ToRestoreCollection = chosen;
            Assert.True(done.Wait(30000));

            Assert.Equal(4, chosen.Count);
            // A clashing name gets " (2)" before its extension: the restored a goes to "a (2).txt"
            // and the older a.txt is kept. Of the two pictures, "later png" takes pic.png and "png
            // bytes" takes pic (2).png.
            Assert.Equal("plain a|older a|hello report|later png|png bytes",
                string.Join("|", Read("restored/a (2).txt"), Read("restored/a.txt"), Read("restored/report.txt"), Read("restored/pic.png"), Read("restored/pic (2).png")));
            Assert.Equal(chosen, restore.FinishedRestoredCollection);
            Assert.Equal(Path.Combine(_dir, "restored", "a (2).txt"), chosen[0].NewPath);
            // Each file took exactly one try.
            Assert.All(chosen, f => Assert.Equal(1, f.RestoreTryCount));

            // Refreshing with the restored rows removes them from the list.
            scan.refreshScanList(restore.FinishedRestoredCollection);
            Assert.Equal(new[] { @"C:\other.txt" }, scan.ScanCollection.Select(f => f.Path));
        }

        [Fact]
        public void DriveManagerListsTheEnginesDrives()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "drives", "C"));
            Directory.CreateDirectory(Path.Combine(_dir, "drives", "D"));

            var drives = new DriveManager().GetDriveList();

            Assert.Equal(2, drives.Count);
            // The drive letters match the engine's list and its order.
            Assert.Equal(UndeleteWrapper.GetDrivesList(), drives.Select(d => d.DriveLetter));
        }

        [Theory]
        [InlineData(0u, "0 byte")]
        [InlineData(1023u, "1023 byte")]
        [InlineData(1024u, "1 KB")]
        [InlineData(1048575u, "1023 KB")]
        [InlineData(1048576u, "1 MB")]
        [InlineData(1073741823u, "1023 MB")]
        [InlineData(1073741824u, "> 1 GB")]
        [InlineData(uint.MaxValue, "> 3 GB")]
        public void SizeTextTakesTheLargestWholeUnit(uint size, string expected)
        {
            // The size text uses the largest unit with a whole value of at least 1, rounded down.
            // For example 1048575 bytes is 1023.99 KB, giving "1023 KB", and uint.MaxValue is
            // about 3.99 GB, giving "> 3 GB".
            Assert.Equal(expected, FoundFileService.CalculateToSuitableSizeUnit(size));
        }

        [Fact]
        public void DictionaryRoundTripsThroughSerializationHelper()
        {
            var dictionary = new SerializableDictionary<string, int> { { "a", 1 }, { "b", 2 } };

            // The dictionary is written to a string and read back into a new instance of the same
            // type.
            var back = SerializationHelper.Deserialize(dictionary.GetType(), SerializationHelper.Serialize(dictionary));

            Assert.Equal(dictionary, (SerializableDictionary<string, int>)back);
        }

        private const string ItemA1 = "<item><key><string>a</string></key><value><int>1</int></value></item>";
        private const string ItemA2 = "<item><key><string>a</string></key><value><int>2</int></value></item>";
        private const string ItemB2 = "<item><key><string>b</string></key><value><int>2</int></value></item>";

        [Theory]
        [InlineData("<dictionary />", "")]
        [InlineData("<dictionary>" + ItemA1 + ItemB2 + "</dictionary>", "a=1;b=2")]
        [InlineData("<dictionary>" + ItemA1 + ItemA2 + "</dictionary>", "ArgumentException")]
        [InlineData("<!DOCTYPE dictionary [<!ENTITY x \"y\">]><dictionary />", "XmlException")]
        public void DictionaryIsReadBack(string xml, string expected)
        {
            string result;
            try
            {
                var read = (SerializableDictionary<string, int>)SerializationHelper.Deserialize(typeof(SerializableDictionary<string, int>), xml);
                result = string.Join(";", read.Select(p => p.Key + "=" + p.Value));
            }
            catch (Exception ex)
            {
                // GetBaseException gives the innermost exception, so the rows can name
                // ArgumentException for the duplicate key "a" and XmlException for the DOCTYPE.
                result = ex.GetBaseException().GetType().Name;
            }
            Assert.Equal(expected, result);
        }
    }
}
