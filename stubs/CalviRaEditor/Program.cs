/*
 * Stand-in for CalviRaEditor.exe, the translation editor (another program, a host that can't be had
 * here) that the settings window's "language missing" link starts from the program's folder. It
 * edits nothing: it appends the arguments of each start, as one line, to the file named by the
 * environment variable CALVIRA_EDITOR_LOG (default: calvira-editor.log in the temp folder).
 */
using System;
using System.IO;

namespace CalviRaEditor
{
    public static class Program
    {
        public const string LogVariable = "CALVIRA_EDITOR_LOG";

        public static void Main(string[] args)
        {
            string log = Environment.GetEnvironmentVariable(LogVariable);
            File.AppendAllText(string.IsNullOrEmpty(log) ? Path.Combine(Path.GetTempPath(), "calvira-editor.log") : log,
                string.Join(" ", args) + Environment.NewLine);
        }
    }
}
