/*
 * Stand-in for the Windows shell as its COM interop (Shell32) shows the recycle bin: Shell,
 * Folder, FolderItems and FolderItem, with the members ValraRo uses. It reads a trash folder in
 * the freedesktop layout: files/<name> holds each deleted item, info/<name>.trashinfo its original
 * path ("Path=", URL-encoded).
 *
 * Setting: the environment variable VALRARO_TRASH names the trash folder. Unset, it is the user's
 * home trash, $XDG_DATA_HOME/Trash, else ~/.local/share/Trash.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Shell32
{
    public class Shell
    {
        public const string TrashVariable = "VALRARO_TRASH";

        /// <summary>
        /// 10 is the recycle bin's folder number; no other folder is served, so they give null.
        /// </summary>
        public Folder NameSpace(object vDir)
        {
            if (!(vDir is int) || (int)vDir != 10)
            {
                return null;
            }
            string trash = Environment.GetEnvironmentVariable(TrashVariable);
            if (string.IsNullOrEmpty(trash))
            {
                string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                if (string.IsNullOrEmpty(data))
                {
                    data = System.IO.Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "", ".local", "share");
                }
                trash = System.IO.Path.Combine(data, "Trash");
            }
            return new Folder(trash);
        }
    }

    public class Folder
    {
        private readonly string _trash;

        internal Folder(string trash)
        {
            _trash = trash;
        }

        /// <summary>
        /// Reads the trash anew on each call: each info file whose item is still in files/, in
        /// ordinal order of the names.
        /// </summary>
        public FolderItems Items()
        {
            var items = new List<FolderItem>();
            string info = System.IO.Path.Combine(_trash, "info");
            if (!Directory.Exists(info))
            {
                return new FolderItems(items);
            }
            var infoFiles = Directory.GetFiles(info, "*.trashinfo");
            Array.Sort(infoFiles, string.CompareOrdinal);
            foreach (var infoFile in infoFiles)
            {
                string path = System.IO.Path.Combine(_trash, "files", System.IO.Path.GetFileNameWithoutExtension(infoFile));
                string original = null;
                foreach (var line in File.ReadAllLines(infoFile))
                {
                    if (line.StartsWith("Path="))
                    {
                        original = Uri.UnescapeDataString(line.Substring(5));
                    }
                }
                if (original != null && (File.Exists(path) || Directory.Exists(path)))
                {
                    items.Add(new FolderItem(path, original));
                }
            }
            return new FolderItems(items);
        }

        /// <summary>
        /// Column 0 is the item's name, column 1 the folder it was deleted from; other columns are
        /// not served and give "".
        /// </summary>
        public string GetDetailsOf(object vItem, int iColumn)
        {
            var item = vItem as FolderItem;
            if (item == null)
            {
                return "";
            }
            int slash = item.OriginalPath.LastIndexOfAny(new[] { '/', '\\' });
            if (iColumn == 0)
            {
                return item.OriginalPath.Substring(slash + 1);
            }
            if (iColumn == 1)
            {
                return slash < 0 ? "" : item.OriginalPath.Substring(0, slash == 0 ? 1 : slash);
            }
            return "";
        }
    }

    public class FolderItems
    {
        private readonly List<FolderItem> _items;

        internal FolderItems(List<FolderItem> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public FolderItem Item(object index)
        {
            return _items[Convert.ToInt32(index)];
        }
    }

    public class FolderItem
    {
        internal FolderItem(string path, string originalPath)
        {
            Path = path;
            OriginalPath = originalPath;
        }

        /// <summary>
        /// The item's own file in the trash.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// In bytes, as the shell gives it (an int); a folder gives 0.
        /// </summary>
        public int Size
        {
            get { return File.Exists(Path) ? (int)Math.Min(new FileInfo(Path).Length, int.MaxValue) : 0; }
        }

        internal string OriginalPath { get; private set; }
    }
}
