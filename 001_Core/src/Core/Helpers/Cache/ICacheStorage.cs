/*
 * File-level cache store. It clears and sizes the cameras cache, and writes, locates and reads
 * server preview bytes.
 */
namespace Core.Helpers.Cache {
  public interface ICacheStorage {
    void ClearCamerasCache();
    string GetCamerasCacheSizeInMb();
    void WriteServerPreview(string serverId, byte[] previewBytes);
    byte[] ReadServerPreview(string filePath);
    string GetServerPreviewFilePath(string fileName);
  }
}
