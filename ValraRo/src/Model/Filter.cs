/*
 * The file types of the overview's filters, as extensions without their dot. getFilterString
 * writes a list as one text, each extension followed by "|": the form CustomViewModel splits, and
 * the filter text ScanManager and FoundFileService look a file's extension (without its dot) up in.
 */
using System.Text;

namespace ValraRo.Model
{
    public static class Filter
    {
        public static readonly string[] DocumentsFilter =
        {
            "doc", "docx", "dot", "odt", "rtf", "txt", "pdf", "xls", "xlsx", "ods", "csv", "ppt", "pptx", "odp"
        };

        public static readonly string[] VideoAudioFilter =
        {
            "mp3", "wav", "wma", "ogg", "flac", "aac", "m4a", "mid", "mp4", "m4v", "avi", "mkv", "wmv", "mov", "mpg", "mpeg", "flv", "3gp"
        };

        public static readonly string[] imagesFilter =
        {
            "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff", "ico", "psd", "raw", "cr2", "nef"
        };

        public static string getFilterString(string[] extensions)
        {
            var filter = new StringBuilder();
            foreach (string extension in extensions)
            {
                filter.Append(extension).Append('|');
            }
            return filter.ToString();
        }
    }
}
