// Points InternetTools.OpenURL at the browser stand-in (stubs/browser/browser-stub.sh, copied beside
// the tests): the default value of HKEY_CLASSES_ROOT\http\shell\open\command in Mono's emulated
// registry names it, and BROWSER_STUB_LOG gives it a fresh log file. Dispose restores the value.
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace Tests.Helpers
{
    public sealed class BrowserStub : IDisposable
    {
        private const string CommandKey = @"http\shell\open\command";
        private readonly object _previous;
        public readonly string LogFile = Path.Combine(Path.GetTempPath(), "browser-stub-" + Guid.NewGuid().ToString("N") + ".log");

        public BrowserStub()
        {
            Environment.SetEnvironmentVariable("BROWSER_STUB_LOG", LogFile);
            string script = Path.Combine(Path.GetDirectoryName(typeof(BrowserStub).Assembly.Location), "browser-stub.sh");
            using (var key = Registry.ClassesRoot.CreateSubKey(CommandKey))
            {
                _previous = key.GetValue("");
                key.SetValue("", script);
            }
        }

        /// <summary>The URLs the stand-in received, once it has been started count times (10 s at most).</summary>
        public string[] Urls(int count)
        {
            string[] lines = new string[0];
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                if (File.Exists(LogFile) && (lines = File.ReadAllLines(LogFile)).Length >= count)
                    break;
            return lines;
        }

        public void Dispose()
        {
            using (var key = Registry.ClassesRoot.CreateSubKey(CommandKey))
            {
                if (_previous == null)
                    key.DeleteValue("", false);
                else
                    key.SetValue("", _previous);
            }
            File.Delete(LogFile);
        }
    }
}
