/*
 * Holds raw image bytes and gives a platform image, optionally scaled; the scale factor defaults
 * to 1.0.
 */
namespace Core.Helpers.Cache {
  public interface IImageWrapper<T> {
    T GetImage(double scaleFactor = 1.0);
    byte[] ImageData { get; }
  }
}
