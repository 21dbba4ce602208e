/*
 * Wraps a single log4net logger configured from the application's XML configuration. When
 * G.IsPortable is true, the RollingFileAppender is moved to logfile.log under G.GetAppDataPath().
 */
using log4net;
using log4net.Config;

namespace AbSettings
{
    public static class Log
    {
        /// <summary>
        /// Null until InitLogging runs.
        /// </summary>
        private static log4net.ILog _logger;

        public static log4net.ILog Logger
        {
            get { return _logger; }

        }
        internal static void InitLogging(System.Type type)
        {
            // Configure runs first so that the appender retarget below overrides the configured
            // file path.
            log4net.Config.XmlConfigurator.Configure();
            _logger = log4net.LogManager.GetLogger(type);

            if (G.IsPortable)
            {
                ChangeLogFileName("RollingFileAppender", System.IO.Path.Combine(G.GetAppDataPath(), "logfile.log"));
            }
            
            _logger.Info("Logger Initialized");
        }

        /// <summary>
        /// Retargets the first appender whose name matches exactly and which is a FileAppender;
        /// ActivateOptions makes the new path take effect. Returns false when no appender matches.
        /// </summary>
        public static bool ChangeLogFileName(string appenderName, string newFilename)
        {
            log4net.Repository.ILoggerRepository repository = log4net.LogManager.GetRepository();
            foreach (log4net.Appender.IAppender appender in repository.GetAppenders())
            {
                if (appender.Name.Equals(appenderName) && appender is log4net.Appender.FileAppender)
                {
                    log4net.Appender.FileAppender fileAppender = appender as log4net.Appender.FileAppender;                    
                    fileAppender.File = newFilename;
                    fileAppender.ActivateOptions();
                    return true;
                }
            }
            return false;
        }
    }
}
