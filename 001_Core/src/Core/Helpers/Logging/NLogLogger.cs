/*
 * Sets up NLog in the constructor and writes the application's log files through it. Its main
 * logger sends Error and above to errors.txt and Debug through Info to info.txt; both files are
 * archived by size. A second logger writes Info entries to sysInfo.txt, and that file is recreated
 * at each start. LogError with an exception also passes it to YandexMetricaReporter.
 * PackLogsToZipFileAsync zips the whole log directory.
 */
namespace Core.Helpers.Logging {
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Threading.Tasks;
    using Core.Helpers.SharedLogic;
    using NLog;
    using NLog.Config;
    using NLog.Layouts;
    using NLog.Targets;

    public class NLogLogger : ILogger {
        private const string LogMessageLayout = "${longdate}|${level:uppercase=true}| ${message}";
        private const string MainLogger = "mainLog";
        private const string SysInfoLogger = "sysInfoLog";

        private readonly string _logDirectoryPath;

        private readonly Logger _internalMainLogger;
        private readonly Logger _internalSystemInfoLogger;

        public NLogLogger(string logDirectoryPath) {
            _logDirectoryPath = logDirectoryPath;
            
            // Assigning LogManager.Configuration replaces the process-wide NLog setup, so
            // constructing another instance reroutes every logger in the process.
            LogManager.Configuration = CreateLoggingConfiguration();

            _internalMainLogger = LogManager.GetLogger(MainLogger);
            _internalSystemInfoLogger = LogManager.GetLogger(SysInfoLogger);
        }

        public void LogError(Exception ex, string typeId, string info, bool criticalError = false) {
            // With typeId "Sync", info "load" and ex.Message "Timeout", this builds "{Sync} load -
            // Timeout\n".
            string message = "{" + typeId + "} " + info + " - " + ex.Message + "\n";
            if (criticalError) {
                // Only critical errors carry the stack trace into the file.
                message += ex.StackTrace + "\n";
            }
            _internalMainLogger.Error(message);

            YandexMetricaReporter.ReportError(ex, info);
        }

        public void LogError(string typeId, string errorMessage) {
            // Writes "(typeId)errorMessage" with no space after the parenthesis, and nothing is
            // passed to YandexMetricaReporter.
            _internalMainLogger.Error("(" + typeId + ")" + errorMessage + "\n");
        }

        public void LogInfo(string info) {
            _internalMainLogger.Info(info);
        }
        
        public void LogSysInfo(string sysInfo) {
            _internalSystemInfoLogger.Info(sysInfo);
        }

        public Task PackLogsToZipFileAsync(string destinationLogFileFullName) {
            return Task.Run(() => {
                string directory = _logDirectoryPath;
                // ZipFile.CreateFromDirectory throws IOException when the destination file already
                // exists, so any earlier archive is removed first.
                if (File.Exists(destinationLogFileFullName)) {
                    File.Delete(destinationLogFileFullName);
                }
                // Passing false for includeBaseDirectory keeps entry paths relative to the log
                // directory, so the Archive subfolder and sysInfo.txt are packed too.
                ZipFile.CreateFromDirectory(directory, destinationLogFileFullName, CompressionLevel.Optimal, false);
            });
        }
        
        private LoggingConfiguration CreateLoggingConfiguration() {
            var loggingConfig = new LoggingConfiguration();

            // конфигурация целей
            FileTarget errorFileTarget = CreateLogFileTargetWithArchiving("errors");
            loggingConfig.AddTarget(errorFileTarget);

            FileTarget infoFileTarget = CreateLogFileTargetWithArchiving("info");
            loggingConfig.AddTarget(errorFileTarget);

            // правило записи
            loggingConfig.AddRule(LogLevel.Error, LogLevel.Off, errorFileTarget, MainLogger);
            // Together with the rule above, Error and higher go to the errors file, Debug and Info
            // go to the info file, and Warn matches neither rule.
            loggingConfig.AddRule(LogLevel.Debug, LogLevel.Info, infoFileTarget, MainLogger);

            // Цель для записи информации о системе
            var sysInfoLogFilePath = Path.Combine(_logDirectoryPath, "sysInfo.txt");
            // DeleteOldFileOnStartup makes sysInfo.txt hold only entries from the current run.
            var sysInfoTarget = new FileTarget(SysInfoLogger) {
                FileName = sysInfoLogFilePath,
                Layout = LogMessageLayout,
                DeleteOldFileOnStartup = true
            };
            loggingConfig.AddTarget(sysInfoTarget);
            // Only the Info level of the system-info logger reaches this file.
            loggingConfig.AddRule(LogLevel.Info, LogLevel.Info, sysInfoTarget, SysInfoLogger);

            return loggingConfig;
        }

        /// <summary>
        /// For "errors", this writes to &lt;dir&gt;/errors.txt. Once that file grows past 10485760
        /// bytes it rolls into &lt;dir&gt;/Archive/errors.{#}.txt, where {#} is a sequence number,
        /// and only three archives are kept.
        /// </summary>
        private FileTarget CreateLogFileTargetWithArchiving(string logFileName) {
            var rootLogDirectoryPath = _logDirectoryPath;

            string fileName = Path.Combine(rootLogDirectoryPath, logFileName + ".txt");
            string archivedFileName = Path.Combine(rootLogDirectoryPath, "Archive", logFileName + ".{#}.txt");

            var fileTarget = new FileTarget(MainLogger) {
                FileName = fileName, 
                Layout = LogMessageLayout, 
                ArchiveFileName = archivedFileName,
                ArchiveAboveSize = 10485760, //10 МБайт
                MaxArchiveFiles = 3,
                ArchiveNumbering = ArchiveNumberingMode.Sequence,
                ArchiveEvery = FileArchivePeriod.None,
                CreateDirs = true
            };

            return fileTarget;
        }

       
        private ConsoleTarget CreateDebugTarget() {
            return new ConsoleTarget(MainLogger) {
                Layout = "[DEBUG_LOG]: ${longdate}|${level:uppercase=true}| ${message}",
                AutoFlush = true
            };
        }
    }
}
