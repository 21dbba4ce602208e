/*
 * Holds process-wide static state for an application: settings access, a lazily created INI-backed
 * settings keeper, language selection, data paths, affiliate and version strings, and a logging
 * front end with a rolling history. Most properties create their objects on first read, and
 * several depend on each other. Sk needs the settings' app name, Language needs Sk and the
 * translation provider, and BugReporter needs both. Paths switch to the application folder when a
 * portable marker file sits there outside the Program Files folders. The log overloads funnel into
 * logFinal, which writes through log4net when enabled and appends to the 50-entry LogHistory queue
 * used for bug reports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

using AlbeLix.Application;
using AlbeLix.Enums;
using CalviRa;
using AbSettings.Properties;
using AbSettings.Tools;
using ZenviRio;
using ZenviRio.Interfaces;
using ZenviRio.Managers;

namespace AbSettings
{
    /// <summary>
    /// Mostly static members; only UpdateableInfoVersion belongs to an instance, reached through
    /// Instance.
    /// </summary>
    public class G
    {

        public delegate void StringChangeEventHandler(StringChangeEventArgs changedStrings);
        /// <summary>
        /// Carries the old and new text of a changed value; the events below pass it as their
        /// EventArgs with a null sender.
        /// </summary>
        public class StringChangeEventArgs : EventArgs
        {
            public string Before { get; set; }

            public string After { get; set; }

            public StringChangeEventArgs(string before, string after)
            {
                Before = before;
                After = after;
            }
        }



        private static SettingsKeeper _sk = null;
        /// <summary>
        /// Set this before Sk or Affiliate is first read: Sk records it at initialization and
        /// Affiliate caches a value derived from it.
        /// </summary>
        public static LicenseTypeEnum LicenseType = LicenseTypeEnum.Freeware;
        public static Settings S
        {
            get
            {
                return Settings.Default;
            }
        }


        /// <summary>
        /// Not cached: each read checks the file system again through CheckPortable.
        /// </summary>
        public static bool IsPortable
        {
            get
            {
                return CheckPortable();
            }
        }

        public static SettingsKeeper Sk
        {
            get
            {
                // The first read builds the keeper and compares the stored version and license
                // markers with the current ones. The markers are rewritten at the end, so each
                // event fires only once per change.
                if (_sk == null)
                {
                    if (CheckPortable())
                    {
                        // Portable mode keeps the INI file in the application folder; otherwise
                        // the keeper is built from the app name and a true flag, without an
                        // explicit folder.
                        _sk = new SettingsKeeper(ManagerType.Ini, S.AppName, G.GetAppDirectory()); // the file is automatically created if it does not exist
                    }
                    else
                        _sk = new SettingsKeeper(ManagerType.Ini, S.AppName, true); // the file is automatically created if it does not exist



                    // _sk is already assigned at this point, so event handlers and the
                    // FirstInstallDateTime getter that read Sk reuse this instance instead of
                    // recursing into creation.
                    var latestInitializedVersion = _sk.GetValue("SettingKey_latestInitializedVersion", G.S.AppVersion);
                    if (latestInitializedVersion != G.S.AppVersion)
                    {
                        // Listeners get the previously recorded version as Before and the current
                        // one as After, and then the downloaded language files are removed.
                        InvokeOnNewerVersionNumberInstalledWhenInitializing(new G.StringChangeEventArgs(latestInitializedVersion, G.S.AppVersion));
                        DeleteDownloadedLangFiles();
                    }

                    // if the property is not defined set it's value
                    else if (latestInitializedVersion == null) // if we are at the first start
                    {
                        // The FirstInstallDateTime getter already saves the current time when no
                        // date exists; this line writes the returned value again.
                        _sk.SetEntry("SettingKey_InstallDateTime", FirstInstallDateTime);
                    }

                    var latestInitializedLicense = _sk.GetValue("SettingKey_latestInitializedLicense", G.LicenseType.ToString());
                    var actualLicense = G.LicenseType.ToString();
                    if (latestInitializedLicense != actualLicense)
                    {
                        // Same notification for the license, with the stored and current enum
                        // names as old and new values.
                        InvokeOnDifferentLicenseTypeInstalledWhenInitializing(new G.StringChangeEventArgs(latestInitializedLicense, actualLicense));
                    }


                    // Recording the current version and license here is what limits the checks
                    // above to the first start after a change.
                    _sk.SetEntry("SettingKey_latestInitializedVersion", G.S.AppVersion);
                    _sk.SetEntry("SettingKey_latestInitializedLicense", actualLicense);
                }

                return _sk;
            }
            set
            {
                // Assigning replaces the keeper without running the version and license checks;
                // assigning null makes the next read build a new keeper and run them again.
                _sk = value;
            }
        }

        /// <summary>
        /// Removes only the files directly inside the language folder, so subfolders remain. A file
        /// that cannot be deleted throws out of the Sk getter.
        /// </summary>
        private static void DeleteDownloadedLangFiles()
        {
            string langLocation = G.GetLocalAppDataLangPath();

            var dinfo = new DirectoryInfo(langLocation);
            if (dinfo.Exists)
            {
                FileInfo[] files = dinfo.GetFiles();
                foreach (FileInfo file in files)
                {

                    file.Delete();

                }
            }

        }

        public static event EventHandler OnNewerVersionNumberInstalledWhenInitializing;

        /// <summary>
        /// The delegate is copied to a local first, so a handler that unsubscribes between the null
        /// check and the call cannot cause a null invocation; handlers receive a null sender.
        /// </summary>
        public static void InvokeOnNewerVersionNumberInstalledWhenInitializing(StringChangeEventArgs e)
        {
            var handler = OnNewerVersionNumberInstalledWhenInitializing;
            if (handler != null)
            {
                handler(null, e);
            }
        }

        public static event EventHandler OnDifferentLicenseTypeInstalledWhenInitializing;

        public static void InvokeOnDifferentLicenseTypeInstalledWhenInitializing(StringChangeEventArgs e)
        {
            var handler = OnDifferentLicenseTypeInstalledWhenInitializing;
            if (handler != null)
            {
                handler(null, e);
            }
        }




        public static Dictionary<string, string> S_OtherSettings = new Dictionary<string, string>();



        /// <summary>
        /// History of the last 50 log lines
        /// </summary>
        public static Queue<string> LogHistory = new Queue<string>();



        /// <summary>
        /// Appends process name, language, app, version, license, affiliate, build id, user names,
        /// pointer size, working and app folders, and OS. With writeToLogDirectly each line goes
        /// through log instead, which writes the log file and also records it in the history.
        /// </summary>
        public static void AddSystemInfosToLogHistory(bool writeToLogDirectly = false)
        {
            try
            {

                var userName = ApplicationHelper.GetUserName(false);
                var loggedInUserName = ApplicationHelper.GetLoggedInUserName(false);
                if (writeToLogDirectly)
                {
                    log("Current Process Name: " + _processName);
                    // IntPointerSize is 4 in a 32-bit process and 8 in a 64-bit one.
                    log(string.Format(

                        "Lang: {0} App: {1} Version: {2} LicenseType: {3} Affiliate: {4} HudsonBuild: {5} Username: {6} LoggedInUserName: {7} IntPointerSize: {8}",
                        Language, S.AppName,
                        S.AppVersion, LicenseType, Affiliate, S.HudsonBuildID,
                        userName, loggedInUserName, IntPtr.Size));
                    log(string.Format("Working directory / App Directory: {0} / {1}",
                                      Directory.GetCurrentDirectory(), GetAppDirectory()));
                    log(string.Format("OS: {0}", AlbeLix.WindowsVersionInfo.VersionString));

                }
                else
                {
                    // These direct enqueues take neither the lock nor the 50-entry cap that
                    // logFinal applies.
                    LogHistory.Enqueue("Current Process Name: " + _processName);
                    LogHistory.Enqueue(string.Format(
                        "Lang: {0} App: {1} Version: {2} LicenseType: {3} Affiliate: {4} HudsonBuild: {5} Username: {6} LoggedInUserName: {7} IntPointerSize: {8}",
                        Language, S.AppName,
                        S.AppVersion, LicenseType, Affiliate, S.HudsonBuildID,
                        userName, loggedInUserName, IntPtr.Size));
                    LogHistory.Enqueue(string.Format("Working directory / App Directory: {0} / {1}",
                                                     Directory.GetCurrentDirectory(), GetAppDirectory()));
                    LogHistory.Enqueue(string.Format("OS: {0}", AlbeLix.WindowsVersionInfo.VersionString));
                }
            }
            catch (Exception ex)
            {
                // Any failure, for example while reading user names, is logged with its stack
                // trace only.
                log(ex.StackTrace);

            }


        }


        static CalviRa.CalviRa s_calviRa = null;
        public static CalviRa.CalviRa CalviRa
        {
            get
            {
                // The translation provider is created once, rooted at the local app data folder,
                // and that path lookup throws when AppName is empty outside the designer.
                if (s_calviRa == null)
                {
                    var localAppDataPath = GetLocalAppDataPath();

                    s_calviRa = new CalviRa.CalviRa(localAppDataPath);
                }


                return s_calviRa;
            }

            set { s_calviRa = value; }
        }








        static CalviRa.LanguageInfo s_language = null;
        public static LanguageInfo Language
        {
            get
            {
                // Resolution order is the language name saved in Sk, then the provider's automatic
                // guess, then an empty LanguageInfo, so the getter never returns null.
                if (s_language == null)
                {
                    if (Sk != null)
                    {
                        s_language = GetLanguages(Sk.GetValue("Language", ""));
                    }
                    if (s_language == null)
                    {
                        s_language = CalviRa.GetBestLanguageAutoGuess();

                    }
                    if (s_language == null)
                    {
                        s_language = new CalviRa.LanguageInfo();
                    }

                }

                return s_language;
            }
            set
            {
                if (value != null)
                {
                    // Null is ignored, and so is a value with the same FileName as the current
                    // one, so re-selecting a language neither rewrites Sk nor raises
                    // CurrentLanguageChanged.
                    if (s_language == null || s_language.FileName != value.FileName)
                    {
                        s_language = value;
                        Sk.SetEntry("Language", value.LanguageName);
                        // The event's sender is the new LanguageInfo rather than null.
                        InvokeCurrentLanguageChanged(value, EventArgs.Empty);

                        // Only the calling thread's cultures change; a culture name "de", for
                        // example, gives German number and date formatting on this thread.
                        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(G.Language.LanguageCultureName);
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(G.Language.LanguageCultureName);
                    }
                }
            }
        }


        public static AbBugReporter.BugReportManager s_bugReporter = null;
        public static AbBugReporter.BugReportManager BugReporter
        {
            get
            {
                // The first read builds the manager from AppName, VersionFloat, LicenseType,
                // Language and Sk. It captures their values at that moment and triggers their lazy
                // setup.
                return s_bugReporter ?? (s_bugReporter = new AbBugReporter.BugReportManager(G.S.AppName, VersionFloat, LicenseType, Language, Sk, true, false));
            }
        }

        static string _affiliate; // for remembering the affiliate string because it is calculated only once and then stored here
        public static string Affiliate
        {
            get
            {
                // An empty cached value counts as not yet computed, so the result is derived again
                // until it is non-empty.
                if (string.IsNullOrEmpty(_affiliate))
                {
                    if (!string.IsNullOrEmpty(G.S.OverrideAffiliate))
                    {
                        _affiliate = G.S.OverrideAffiliate;
                    }
                    else if (G.LicenseType == LicenseTypeEnum.PayWhatYouWant || G.LicenseType == LicenseTypeEnum.Lite)
                    {
                        _affiliate = G.S.AppName;
                    }
                    else
                    {
                        // For AppName "Tool" and license Freeware the result is "ToolFreeware",
                        // because the enum contributes its member name.
                        _affiliate = G.S.AppName + G.LicenseType; // Developer is not supposed to make changes to this field
                    }
                }


                return _affiliate;
            }
        }



        public static string VersionInfo
        {
            get
            {
                // With a revision set, the result reads like "Version 1.5,120,4711,88", joining
                // app version, build number, revision and build id; otherwise it is the bare app
                // version.
                if (!string.IsNullOrEmpty(G.S.HudsonSVNRevision))
                {
                    return string.Format("Version {0},{1},{2},{3}", G.S.AppVersion, G.S.HudsonBuildNumber, G.S.HudsonSVNRevision, G.S.HudsonBuildID);
                }
                return G.S.AppVersion;
            }
        }


        public static event EventHandler OnHigherUpdateableInfoVersionNumber;

        public static void InvokeOnHigherUpdateableInfoVersionNumber(StringChangeEventArgs e)
        {
            var handler = OnHigherUpdateableInfoVersionNumber;
            if (handler != null)
            {
                handler(null, e);
            }
        }




        private int _updateableInfoVersion; // this is the attribute value for updateableInfoVersion attribute within the appcast.xml
        public int UpdateableInfoVersion
        {
            get { return _updateableInfoVersion; }
            set
            {
                // Fires on any change, up or down, with old and new values as invariant strings.
                // The field is updated before handlers run, so they see the new value.
                if (value != _updateableInfoVersion)
                {
                    var stringChangeEventArgs = new StringChangeEventArgs(_updateableInfoVersion.ToString(CultureInfo.InvariantCulture), value.ToString(CultureInfo.InvariantCulture));
                    _updateableInfoVersion = value;


                    InvokeOnHigherUpdateableInfoVersionNumber(stringChangeEventArgs);
                }

            }
        }
        public static float VersionFloat
        {
            get
            {
                if (S == null || string.IsNullOrEmpty(G.S.AppVersion))
                {
                    return 0;
                }
                else
                {
                    // Parsing with the en-US format reads "3.5" as 3.5 even after Language has
                    // switched the thread culture to one with a decimal comma. A multi-dot version
                    // such as "1.2.3" makes float.Parse throw.
                    var format = new CultureInfo("en-US").NumberFormat;

                    return float.Parse(S.AppVersion, format);
                }

            }
        }



        /// <summary>
        /// Occurs when [current language changed].
        /// </summary>
        public static event EventHandler CurrentLanguageChanged;
        /// <summary>
        /// Listeners receive the LanguageInfo as sender.
        /// </summary>
        public static void InvokeCurrentLanguageChanged(LanguageInfo lang, EventArgs e)
        {
            var handler = CurrentLanguageChanged;
            if (handler != null)
            {
                handler(lang, e);
            }
        }



        public static LanguageInfo GetLanguages(string languagename)
        {
            LanguageInfo resultLanguageInfo = null;
            // Scans every language and keeps the last exact, case-sensitive name match; the result
            // is null when nothing matches.
            foreach (LanguageInfo lang in CalviRa.AllLanguages.ToArray())
            {
                if (lang.LanguageName == languagename)
                {
                    resultLanguageInfo = lang;
                }
            }
            return resultLanguageInfo;

        }

        public static CalviRa.LanguageInfo[] GetLanguages()
        {
            return CalviRa.AllLanguages.ToArray();
        }

        public static string GetLocalAppDataPath()
        {
            // The app name check is skipped inside the designer.
            if (!IsInDesignMode && string.IsNullOrEmpty(G.S.AppName))
            {
                throw new Exception("Please set an AppName in the Properties.Settings");
            }
            if (CheckPortable())
            {
                // For a portable app in D:\Tools\App this gives "D:\Tools\App\AbSettings\". The
                // trailing backslash lets callers append a subfolder directly.
                return string.Format(@"{0}\AbSettings\", G.GetAppDirectory());
            }
            else
                return string.Format(@"{0}\Abelssoft\{1}\", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), S.AppName);

        }

        public static string GetAppDataPath()
        {
            if (!IsInDesignMode && string.IsNullOrEmpty(G.S.AppName))
            {
                throw new Exception("Please set an AppName in the Properties.Settings");
            }
            if (CheckPortable())
            {
                // Portable roaming data goes to an AppData subfolder, apart from the local data
                // folder above.
                return string.Format(@"{0}\AppData\", G.GetAppDirectory());
            }
            else
                return string.Format(@"{0}\Abelssoft\{1}\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), S.AppName);

        }

        public static string GetLocalAppDataLangPath()
        {
            // Relies on the trailing backslash from GetLocalAppDataPath, giving for example
            // "D:\Tools\App\AbSettings\lang\".
            return GetLocalAppDataPath() + @"lang\";

        }

        /// <summary>
        /// The log file is attached to the bugreport if the user wants it
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetLogFilePath()
        {
            // Uses the same folders as GetAppDataPath, so the log sits beside the roaming data;
            // unlike that method it does not check AppName.
            if (CheckPortable())
            {
                return string.Format(@"{0}\AppData\logfile.log", G.GetAppDirectory());
            }
            else
                return String.Format(@"{0}\Abelssoft\{1}\logfile.log", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), S.AppName);

        }

        public static string GetAppDirectory()
        {
            //api change from Assembly.GetExecutingAssembly().Location Assembly.GetEntryAssembly().Location
            Assembly assembly = Assembly.GetEntryAssembly();

            // When there is no entry assembly, for example when called from unmanaged code, the
            // domain's base directory is used instead.
            if (assembly == null)
            {
                string currentDir = AppDomain.CurrentDomain.BaseDirectory;
                return currentDir;
            }
            return Path.GetDirectoryName(assembly.Location);

        }



        public static bool AutomaticUpdatesEnabled
        {
            get
            {
                // Defaults to true when nothing is stored.
                return Sk.GetValue("AutomaticUpdatesEnabled", true);
            }
            set
            {
                Sk.SetEntry("AutomaticUpdatesEnabled", value);
            }
        }

        public static void log()
        {
        }

        /// <summary>
        /// Number of frames the log overloads skip when building a StackFrame; with 2 it points two
        /// levels above the method that creates it.
        /// </summary>
        static int stackPeek = 2;

        static string _processName = null;

        /// <summary>
        /// Gets a value indicating whether the code runs inside a designer process.
        /// </summary>
        /// <value><c>true</c> if the process is a designer; otherwise, <c>false</c>.</value>
        public static bool IsInDesignMode
        {
            get
            {
                // The process name is looked up once and shared with IsInUnitTestMode, lower-cased
                // and trimmed before comparing.
                if (_processName == null)
                {
                    var currentProcess = Process.GetCurrentProcess();
                    _processName = currentProcess.ProcessName.ToLower().Trim();
                    currentProcess.Dispose();
                }

                bool isInDesignMode = _processName == "devenv" || _processName == "xdesproc";
                return isInDesignMode;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the code runs inside a unit test runner.
        /// </summary>
        /// <value><c>true</c> if the process is a test runner; otherwise, <c>false</c>.</value>
        public static bool IsInUnitTestMode
        {
            get
            {
                if (_processName == null)
                {
                    var currentProcess = Process.GetCurrentProcess();
                    _processName = currentProcess.ProcessName.ToLower().Trim();
                    currentProcess.Dispose();
                }

                bool isInUnitTestMode = _processName.Contains("nunit-agent") || _processName == "jetbrains.resharper.taskrunner.clr4.msil";
                return isInUnitTestMode;
            }
        }


     

        /// <summary>
        /// Placeholders are line number, declaring type, method name and message, for example "[42
        /// App.Runner.Start]: started".
        /// </summary>
        public static string loggingFormat = "[{0} {1}.{2}]: {3}";
        /// <summary>
        /// Used when no line number is available: method name, then message.
        /// </summary>
        public static string loggingFormatWithoutMetadata = "[Method {0}]: {1}";

        public static bool _loggingTurnedOn = true;

     

        /// <summary>
        /// In the designer only the console gets the text, and the history is left alone.
        /// </summary>
        static void logFinal(string s, bool forceWritingInLogFile = false)
        {
            if (IsInDesignMode)
            {
                System.Console.WriteLine(s);
                return;
            }

            if (LoggingTurnedOn || forceWritingInLogFile)
            {
                // log4net is set up on first use. If setup throws, this message is dropped without
                // reaching the history, and the next call tries again.
                if (Log.Logger == null)
                {
                    var start = DateTime.Now;
                    try
                    {
                        Log.InitLogging(typeof(G));
                    }
                    catch (Exception)
                    {
                       
                        return;
                    }

                    Log.Logger.Info("Logger initialized");
                    var stop = DateTime.Now;
                    // Records how long setup took in whole milliseconds.
                    Log.Logger.Info("Initialization of log4net took " + (int)(stop - start).TotalMilliseconds + " milliseconds");
                }
            }

            if (LoggingTurnedOn || forceWritingInLogFile)
            {
                if (Log.Logger != null)
                {
                    Log.Logger.Debug(s);
                }
            }
            // log History needed for BugReports and affilis. Add to list of last logs.


            lock (LogHistory)
            {
                // Under the lock the queue holds at most 50 entries: at 50, the oldest is dropped
                // before the new one is added.
                if (LogHistory.Count > 49)
                {
                    LogHistory.Dequeue();
                }
                LogHistory.Enqueue(s);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [logging turned on].
        /// </summary>
        /// <value><c>true</c> if [logging turned on]; otherwise, <c>false</c>.</value>
        public static bool LoggingTurnedOn
        {
            get
            {
                return _loggingTurnedOn;
            }

            set
            {
                _loggingTurnedOn = value;
            }
        }

        /// <summary>
        /// The message is appended after the parameters and formatted into
        /// loggingFormatWithoutMetadata. With one parameter "Run" and message "done" the text
        /// becomes "[Method Run]: done", which is then passed with a caller frame to the overload
        /// below.
        /// </summary>
        public static void log(string tobeloggedstring, params string[] parameters)
        {

            var stackFrame = new StackFrame(stackPeek);
            var length = parameters.Length + 1;
            Array.Resize(ref parameters, length);
            parameters[length - 1] = tobeloggedstring;
            var finallog = string.Format(loggingFormatWithoutMetadata, parameters);
            log(finallog, stackFrame, false);

        }

        public static void log(Exception ex)
        {
            var stackFrame = new StackFrame(stackPeek);
            // Exceptions force file output even when logging is off, written as two entries: type
            // plus message, then the stack trace.
            log(ex.GetType() + ", " + ex.Message, stackFrame, true);
            log(ex.StackTrace, stackFrame, true);
        }

        /// <summary>
        /// Logs the same as s.
        /// </summary>
        /// <param name="s">The s.</param>
        public static void log(string s)
        {
            // Passes the name of the method stackPeek frames up as the single format parameter of
            // the params overload.
            log(s, new StackFrame(stackPeek).GetMethod().Name);
        }

        // log second method, including Stackframe and forcing writing to the log
        public static void log(string s, StackFrame callingStackFrame = null, bool forceWritingInLogFile = false)
        {

            // A frame wraps the text with its method name, plus line number and declaring type
            // when available; without a frame the text is logged unchanged.
            if (callingStackFrame != null)
            {
                string methodName = callingStackFrame.GetMethod().Name;
                int lineNumber = callingStackFrame.GetFileLineNumber();

                System.Type declaringType = callingStackFrame.GetMethod().DeclaringType;
                // GetFileLineNumber yields 0 when no debug symbols are available, so the shorter
                // format is used.
                if (lineNumber == 0)
                {
                    s = string.Format(G.loggingFormatWithoutMetadata, methodName, s);
                }
                else
                {
                    s = string.Format(G.loggingFormat, lineNumber, declaringType, methodName, s);
                }
            }



            logFinal(s, forceWritingInLogFile);
        }


        public static G _instance = null;

        public static G Instance
        {
            get
            {
                // Creates an instance on first read. The constructor also stores itself, so any
                // later new G() replaces what Instance returns.
                return _instance ?? (_instance = new G());
            }
        }

        public G()
        {
            _instance = this;
        }


        static string ProgramFilesx86()
        {
            // A 64-bit process, or a 32-bit one under WOW64 where PROCESSOR_ARCHITEW6432 is set,
            // gets ProgramFiles(x86); otherwise ProgramFiles.
            if (8 == IntPtr.Size
                || (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }


        private static bool CheckPortable()
        {
            string appDir = GetAppDirectory();
            string checkfile = Path.Combine(appDir, "abportable.txt");
            // Portable only when abportable.txt exists beside the executable and that folder is
            // not inside either Program Files folder; the folder test is a case-sensitive
            // substring match.
            if ((System.IO.File.Exists(checkfile)) && (!IsInFolder(checkfile, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles))) && (!IsInFolder(checkfile, ProgramFilesx86())))
            {
                return true;
            }
            return false;
        }

        // a host without a Program Files folder (empty path or no variable) holds no program in it
        private static bool IsInFolder(string path, string folder)
        {
            return !string.IsNullOrEmpty(folder) && path.Contains(folder);
        }


        public static DateTime FirstInstallDateTime
        {
            get
            {
                // When no date is stored, the current time is saved and returned, so the first
                // read fixes the install date.
                var strDateValue = Sk.GetValue("SettingKey_InstallDateTime", null as string);
                DateTime result;
                if (string.IsNullOrEmpty(strDateValue))
                {
                    result = DateTime.Now;
                    FirstInstallDateTime = result;
                }
                else
                {
                   // The setter writes with the invariant culture, so the text parses back the
                   // same whatever the thread culture is.
                   result = DateTime.Parse(strDateValue, CultureInfo.InvariantCulture);
                   
                }
                return result;

            }

            set
            {
                var dateString = value.ToString(CultureInfo.InvariantCulture);
                Sk.SetEntry("SettingKey_InstallDateTime", dateString);
            }
        }
    
        public static int InfoProviderVersion
        {
            get
            {
                return UpdateableInfoProvider.Instance.InfoVersion;
            }
        }

        public static UpdateableInfoProvider U
        {
            get
            {
                 return UpdateableInfoProvider.Instance;
            }
            
        }

        public static IKeyValueStore<SettingEntry> Store
        {
            // Exposes Sk through its interface, so first use runs the same initialization checks.
            get { return Sk; }

            
        }

        public static DateTime GetVersionInstallDate()
        {
            var installDateEntry = Sk.GetEntry("UpdaterInstallDate");
            var version = Sk.GetValue("UpdaterInstallVersion", "");
            // The saved date counts only when it was recorded for the current app version.
            // Otherwise the current time and version are stored, so the first call after an update
            // restarts the date.
            if(!string.IsNullOrEmpty(version) && version.Equals(G.S.AppVersion) && (installDateEntry != null) && installDateEntry.DateValue != null )
            {
                return installDateEntry.DateValue.Value;
            }
            DateTime now = DateTime.Now;
            Sk.SetEntry("UpdaterInstallDate", now);
            Sk.SetEntry("UpdaterInstallVersion", G.S.AppVersion);
            return now;
        }
    }
}
