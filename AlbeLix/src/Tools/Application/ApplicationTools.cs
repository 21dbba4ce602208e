/*
 * Where an application of the vendor keeps its own files: the same folder in the user's local
 * application data where ZenviRio's XmlManager keeps that application's settings file.
 */
using System;

namespace AlbeLix.Tools.Application
{
    public class ApplicationTools
    {
        /// <summary>
        /// Returns &lt;LocalApplicationData&gt;\Obrotia\&lt;appName&gt;\, ending with a backslash. The folder is
        /// not created here.
        /// </summary>
        public static string GetLocalAppDataPath(string appName)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (!folder.EndsWith("\\"))
            {
                folder += "\\";
            }
            return folder + "Obrotia\\" + appName + "\\";
        }
    }
}
