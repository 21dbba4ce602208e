/*
 * Plain record for one found file: recovery id, path, byte size with its display text, state and
 * recycle bin flag.
 */
using System;

namespace ValraRo.Model
{
    public class File
    {
        public UInt64 FileId { get; set; }

        public string Path { get; set; }

        public UInt32 Size { get; set; }

        public bool InRecycleBin { get; set; }

        public string State { get; set; }

        public string FileSize { get; set; }
    }
}
