/*
 * A single multipicture cell. It reports its size and shows an image, a title and a player state.
 */
using Core.Helpers.Helpers;
using Core.Helpers.NativeMultipictureCompatibility;

namespace Core.Helpers.ScrollableMultipicture {
  public interface IScrollableMultipictureCell<TImage> {
    Size Size { get; }
    void ShowImage(TImage bitmap);
    void SetTitle(string title);
    void SetCellState(PlayerState cellState);
  }
}
