/*
 * Stand-in for the native undelete engine, a device-level host that reads a drive's file table,
 * reports the deleted files it finds and copies one back by its record id. It serves the calls
 * ValraRo makes: GetDrivesList, ScanDrive and RecoverFile.
 *
 * Setting: the environment variable VALRARO_UNDELETE_ROOT names a folder with one subfolder per
 * drive, named by its letter (C, D, ...). Every file below a letter's subfolder counts as a deleted
 * file found on that drive and is reported with the path the engine gives, drive letter and
 * backslashes: <root>/C/docs/a.txt is "C:\docs\a.txt". An empty file has no data left to recover:
 * it is reported as not recoverable, and only by a deep scan. Unset, or naming no folder, the
 * engine reports no drive.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValraRo
{
    public static class UndeleteWrapper
    {
        public const string RootVariable = "VALRARO_UNDELETE_ROOT";

        public class FoundEntry
        {
            public ulong FileId { get; set; }

            public string Path { get; set; }

            public ulong Size { get; set; }

            public bool IsRecoverable { get; set; }
        }

        /// <summary>
        /// On Windows each drive is named as the system names it, "C:\". Elsewhere DriveInfo accepts
        /// only a path under a mount point, so a drive is named by its folder, ending in a separator.
        /// </summary>
        public static List<string> GetDrivesList()
        {
            var drives = new List<string>();
            foreach (var drive in DriveFolders())
            {
                drives.Add(Path.DirectorySeparatorChar == '\\' ? drive.Key + ":\\" : drive.Value + Path.DirectorySeparatorChar);
            }
            return drives;
        }

        /// <summary>
        /// Takes a drive as GetDrivesList names it, or as "C:\". The id of a file holds its drive's
        /// letter and its place among the drive's files, so RecoverFile finds it again.
        /// </summary>
        public static List<FoundEntry> ScanDrive(string drive, bool deepScan)
        {
            var entries = new List<FoundEntry>();
            char letter = LetterOf(drive);
            var files = FilesOf(letter);
            for (int i = 0; i < files.Count; i++)
            {
                var info = new FileInfo(files[i].Value);
                bool recoverable = info.Length > 0;
                if (!recoverable && !deepScan)
                {
                    continue;
                }
                entries.Add(new FoundEntry
                {
                    FileId = ((ulong)(letter - 'A' + 1) << 32) | (uint)(i + 1),
                    Path = letter + ":\\" + files[i].Key.Replace('/', '\\'),
                    Size = (ulong)info.Length,
                    IsRecoverable = recoverable
                });
            }
            return entries;
        }

        /// <summary>
        /// Copies the file with that id to path, replacing a file there; false when no file has the
        /// id or it is not recoverable.
        /// </summary>
        public static bool RecoverFile(ulong fileId, string path)
        {
            var files = FilesOf((char)('A' - 1 + (int)(fileId >> 32)));
            int index = (int)(fileId & 0xFFFFFFFF) - 1;
            if (index < 0 || index >= files.Count || new FileInfo(files[index].Value).Length == 0)
            {
                return false;
            }
            File.Copy(files[index].Value, path, true);
            return true;
        }

        private static SortedDictionary<char, string> DriveFolders()
        {
            var drives = new SortedDictionary<char, string>();
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return drives;
            }
            foreach (var folder in Directory.GetDirectories(root))
            {
                string name = Path.GetFileName(folder);
                if (name.Length == 1 && char.IsLetter(name[0]) && name[0] < 128)
                {
                    drives[char.ToUpperInvariant(name[0])] = Path.GetFullPath(folder);
                }
            }
            return drives;
        }

        private static char LetterOf(string drive)
        {
            if (drive.Length > 1 && drive[1] == ':')
            {
                return char.ToUpperInvariant(drive[0]);
            }
            string name = Path.GetFileName(drive.TrimEnd('/', '\\'));
            return name.Length == 1 ? char.ToUpperInvariant(name[0]) : '\0';
        }

        /// <summary>
        /// The drive's files as pairs of path below the drive's folder and full path, in ordinal order.
        /// </summary>
        private static List<KeyValuePair<string, string>> FilesOf(char letter)
        {
            var files = new List<KeyValuePair<string, string>>();
            string folder;
            if (!DriveFolders().TryGetValue(letter, out folder))
            {
                return files;
            }
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                files.Add(new KeyValuePair<string, string>(file.Substring(folder.Length).TrimStart('/', '\\'), file));
            }
            files.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
            return files;
        }
    }
}
