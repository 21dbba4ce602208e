using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Shell32;
using AbSettings;
using ValraRo.Model;
using ValraRo.ViewModel;

namespace ValraRo.Services
{
    public static class FoundFileService
    {
        /// <summary>
        /// Returns the items in the recycle bin
        /// </summary>
        public static List<DeletedFile> GetFilesFromRecycleBin()
        {
            var files = new List<DeletedFile>();

            //adds windows recycle bin contents
            Shell shell = new Shell();
            Folder recycleBin = shell.NameSpace(10);

            // The count is read again on every pass, and each item is fetched by index from a
            // fresh Items() call.
            for (int i = 0; i < recycleBin.Items().Count; i++)
            {
                DeletedFile deletedFile = new DeletedFile();
                FolderItem fi = recycleBin.Items().Item(i);
                string filenameWithExtension = recycleBin.GetDetailsOf(fi, 0);
                // When the displayed name has no extension, the extension is taken from the item's
                // path inside the bin, so the filter below can still match it.
                if (System.IO.Path.GetExtension(filenameWithExtension) == "")
                {
                    filenameWithExtension = filenameWithExtension + System.IO.Path.GetExtension(fi.Path);
                }

                string orgFolder = recycleBin.GetDetailsOf(fi, 1);
                // With a filter set, items without an extension are skipped, and the extension is
                // compared without its leading dot, for example "docx" for "report.docx".
                if (!string.IsNullOrEmpty(ProcessViewModel.Instance.Filter))
                {
                    var currentFileExtension = Path.GetExtension(filenameWithExtension);
                    if (string.IsNullOrEmpty(currentFileExtension))
                    {
                        continue;
                    }
                    currentFileExtension = currentFileExtension.Remove(0, 1); //get rid of dot

                    if (!("|" + ProcessViewModel.Instance.Filter).Contains("|" + currentFileExtension + "|"))
                    {
                        continue;
                    }
                }
                // Gets full original path string works for local and network recycle bins
                deletedFile.Path = Path.Combine(orgFolder, filenameWithExtension);
                // Size keeps the raw byte count, and FileSize holds the rounded text for display.
                deletedFile.Size = (UInt32)fi.Size;
                deletedFile.FileSize = CalculateToSuitableSizeUnit((UInt32)fi.Size);
                deletedFile.IsRestorable = true;
                deletedFile.State = Language.Instance.RecycleBinState;
                // Keyed by the item's own path in the bin, as items deleted from one place share
                // their original path.
                deletedFile.DataFile = new Model.File { Path = fi.Path };
                files.Add(deletedFile);
                ProcessViewModel.Instance.RecycleDictionary.Add(fi.Path, fi);
            }

            return files;
        }

        /// <summary>
        /// Integer division truncates at each unit. For example, 1536 gives "1 KB" and 5,000,000
        /// gives "4 MB". Because the input is 32-bit, the largest result is "&gt; 3 GB".
        /// </summary>
        public static string CalculateToSuitableSizeUnit(UInt32 size)
        {
            const uint mb = 1048576;
            const uint gb = 1073741824;

            // Values under 1024 are shown as plain bytes, so 0 gives "0 byte".
            if (size < 1024)
            {
                return size + " byte";
            }
            if (size >= 1024 && size < mb)
            {
                return (size / 1024) + " KB";
            }
            if (size >= mb && size < gb)
            {
                return (size / mb) + " MB";
            }

            return "> " + (size / gb) + " GB";
        }

        public static string SetState(bool isRecoverable)
        {
            if (isRecoverable)
            {
                return Language.Instance.RecoverableState;
            }

            return Language.Instance.NotRecoverableState;
        }

        public static ObservableCollection<DeletedFile> ScannedCollection = new ObservableCollection<DeletedFile>();
        public static ObservableCollection<DeletedFile> DecodedCollection = new ObservableCollection<DeletedFile>();

        /// <summary>
        /// Returns null when the entry was already paired or no partner is found, and returns the
        /// entry unchanged when it is not a recycle bin file. Otherwise it returns a new row that
        /// joins the info and data entries.
        /// </summary>
        public static DeletedFile DecodeEncryptedFilename(DeletedFile data)
        {
            // DeletedFile does not override Equals, so this checks whether this exact object is
            // already present.
            if (DecodedCollection.Contains(data))
            {
                return null;
            }
            DeletedFile decoded = null;

            try
            {
                bool isInfo;
                Match regexMatch = null;
                if (data.InRecycleBin)
                {
                    return data;
                }
                // The patterns need an upper-case drive letter. Because ".+" is greedy, the
                // capture starts after the last "$I" or "$R" in the path; for example,
                // "C:\$Recycle.Bin\S\$IAB12.txt" captures "AB12.txt".
                if (Regex.IsMatch(data.Path, @"^[A-Z]:.+\$I.+$"))
                {
                    G.log(data.Path + " = info");
                    isInfo = true;
                    regexMatch = Regex.Match(data.Path, @"^[A-Z]:.+\$I(.+)$");
                }
                else if (Regex.IsMatch(data.Path, @"^[A-Z]:.+\$R.+$"))
                {
                    // A data path ending in a dot is not paired; it goes back marked as outside
                    // the recycle bin.
                    if (Regex.IsMatch(data.Path, @"^[A-Z]:.+\$R.+\.$"))
                    {
                        data.InRecycleBin = false;
                        return data;
                    }
                    G.log(data.Path + " = data");
                    isInfo = false;
                    regexMatch = Regex.Match(data.Path, @"^[A-Z]:.+\$R(.+)$");
                }
                else
                {
                    data.InRecycleBin = false;
                    return data;
                }

                if (regexMatch.Groups.Count > 1)
                {
                    string encFileName = regexMatch.Groups[1].Captures[0].Value;
                    var newDollarI = "$I" + encFileName;
                    var newDollarR = "$R" + encFileName;
                    string matchString;
                    if (isInfo)
                    {
                        matchString = "\\" + newDollarR;
                    }
                    else
                    {
                        matchString = "\\" + newDollarI;
                    }

                    DeletedFile potentialMatchdata = null;
                    // The first scanned entry that ends with the partner's name and is not yet
                    // marked InRecycleBin is taken. The leading backslash keeps "$RAB12.txt" from
                    // matching "X$RAB12.txt".
                    foreach (var scanneddata in ScannedCollection)
                    {
                        if (scanneddata.Path.EndsWith(matchString) && !scanneddata.InRecycleBin)
                        {
                            potentialMatchdata = scanneddata;
                            break;
                        }
                    }

                    if (potentialMatchdata == null)
                    {
                        data.InRecycleBin = false;
                        return null;
                    }

                    // Both entries are recorded before the row is built, so whichever of them is
                    // decoded later returns null at the top.
                    DecodedCollection.Add(potentialMatchdata);
                    DecodedCollection.Add(data);
                    // The info entry is always passed first, whichever of the two started the
                    // search.
                    decoded = isInfo ? CreateRecyclerRow(data, potentialMatchdata, newDollarI) : CreateRecyclerRow(potentialMatchdata, data, newDollarI);
                    decoded.InRecycleBin = true;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a missing recovered info file, is logged. The method then
                // returns decoded, which is still null if the row was not built, even when both
                // entries were already recorded as paired.
                G.log(ex.StackTrace);
                G.log("in updatecallback");
            }

            return decoded;
        }

        /// <summary>
        /// Recovers the info entry by its FileId into the temp folder and reads the original name
        /// from it. The row shows the data entry's state and size text, and Size takes the larger
        /// of the two byte counts.
        /// </summary>
        private static DeletedFile CreateRecyclerRow(DeletedFile inforow, DeletedFile datarow, string infoFileName)
        {
            G.log("Entering createRecyclerRow");
            var dirInfo = new DirectoryInfo(System.IO.Path.GetTempPath());
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }
            var infofilerecoveryfullpath = dirInfo.FullName + "\\" + infoFileName;
            UndeleteWrapper.RecoverFile(inforow.FileId, infofilerecoveryfullpath);
            var r = MakeRowFromInfoRowData(infofilerecoveryfullpath);
            r.InfoFile = inforow;
            r.DataFile = datarow;
            r.InRecycleBin = true;
            r.State = datarow.State;

            if (datarow.Size >= inforow.Size)
            {
                r.Size = datarow.Size;
            }
            else
            {
                r.Size = inforow.Size;
            }

            r.FileSize = datarow.FileSize;
            return r;

        }

        private static DeletedFile MakeRowFromInfoRowData(string fullrecoverypath)
        {
            G.log("Entering makeRowFromInfoRowData");
            // Throwing here ends the current decode, which then returns null through the caller's
            // catch.
            var fileInfo = new FileInfo(fullrecoverypath);
            if (!fileInfo.Exists)
            {
                throw new ApplicationException("Recovered Info File Not Found!");
            }
            var f = fileInfo.OpenRead();
            // A shorter file leaves the rest of the buffer as zeros, which stops the loop at the
            // first unfilled pair.
            var arr = new byte[544];
            f.Read(arr, 0, arr.Length);
            f.Close();
            var buf = new StringBuilder("");
            //actual name starts from 24th byte and ends with \0 (2 bytes hence 544); a version 2
            //file keeps the name's length there and the name from the 28th byte
            for (var pos = BitConverter.ToInt64(arr, 0) == 2 ? 28 : 24; pos < 544; pos += 2)
            {
                char c;
                // Each character is read from two bytes in the machine's byte order.
                c = BitConverter.ToChar(arr, pos);
                if (c == '\0')
                {
                    break;
                }
                // Control characters are dropped rather than ending the name.
                if (Char.IsControl(c))
                {
                    continue;
                }
                buf.Append(c);
            }
            var s = buf.ToString();
            // FileId and Size start at zero; CreateRecyclerRow then sets the size and links the
            // real entries.
            var r = new DeletedFile
            {
                FileId = 0,
                Path = s,
                IsRestorable = true,
                Size = 0
            };
            return r;
        }
    }
}
