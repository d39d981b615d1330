/*
 * Maps raw image bytes to prepared image bytes.
 */
namespace Core.Helpers.ScrollableMultipicture {
  public interface IImageDataPreparer {
    byte[] Prepare(byte[] imageRawData);
  }
}
