/*
 * Logging contract. It logs errors with or without an exception, logs info and system info lines,
 * and packs the logs into a zip file at a given path.
 */
using System;
using System.Threading.Tasks;

namespace Core.Helpers.Logging {
  public interface ILogger {
    Task PackLogsToZipFileAsync(string destinationLogFileFullName);
    /// <summary>
    /// isVisibleForUser defaults to false.
    /// </summary>
    void LogError(Exception ex, string typeId, string info, bool isVisibleForUser = false);
    void LogError(string typeId, string errorMessage);
    void LogInfo(string info);
    void LogSysInfo(string sysInfo);
  }
}
