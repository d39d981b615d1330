/*
 * Exposes environment parameters, brand info, session id, device info and the app folder path, and
 * can create that folder if it is missing.
 */
using Core.Helpers.Rebranding;

namespace Core.Helpers.AppEnvironment {
  public interface IEnvironmentService {
    EnvironmentParameters EnvironmentParameters { get; }
    IRebranding BrandInfo { get; }
    string SessionId { get; }
    string AppFolderPath { get; }
    DeviceInfo DeviceInfo { get; }
    void CreateAppFilesFolderIfNotExist();
  }
}
