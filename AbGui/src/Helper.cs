/*
 * Small tools of the parts' windows: opening a file or folder with the program the system gives it,
 * and pack URIs of the images compiled into AbGui, with a look-up whether one exists.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Resources;
using AbSettings;

namespace AbGui
{
    public static class Helper
    {
        private const string AbGuiPackUriPrefix = "pack://application:,,,/AbGui;component/";

        public static void CreateProcess(string path)
        {
            try
            {
                Process.Start(path);
            }
            catch (Exception ex)
            {
                G.log(ex);
            }
        }

        public static string CreateAbGuiImagePackUri(string fileName)
        {
            return AbGuiPackUriPrefix + "Images/" + fileName;
        }

        /// <summary>
        /// Whether the pack URI names a resource compiled into AbGui (WPF keeps their paths in lower case).
        /// </summary>
        public static bool IsResourceExists(string uri)
        {
            if (uri == null || !uri.StartsWith(AbGuiPackUriPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            var path = uri.Substring(AbGuiPackUriPrefix.Length).ToLowerInvariant();
            var assembly = typeof(Helper).Assembly;
            using (var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"))
            {
                if (stream == null)
                {
                    return false;
                }
                using (var reader = new ResourceReader(stream))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        if ((string)entry.Key == path)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
