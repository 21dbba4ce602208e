/*
 * Adds restore details to a found file, linking the recycle bin data and info entries it was
 * paired from.
 */
namespace ValraRo.Model
{
    public class DeletedFile : File
    {
        public bool IsRestorable { get; set; }

        public File DataFile { get; set; }

        public File InfoFile { get; set; }

        public int RestoreTryCount { get; set; }

        public string NewPath { get; set; }
    }
}
