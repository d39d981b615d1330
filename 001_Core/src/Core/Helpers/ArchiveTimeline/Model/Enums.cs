/*
 * Holds the timeline's loading-indicator states and scroll directions. The scroll aliases share
 * values, so Left, ToBegin and ScrolledToLeft are all equal.
 */
namespace Core.Helpers.ArchiveTimeline.Model {
  public enum LoadingIndicatorState {
    Hidden,
    Loading,
  }

  public enum ScrollDirection {
    ScrolledToLeft,
    ScrolledToRight,
    Left = ScrolledToLeft,
    ToBegin = ScrolledToLeft,
    ToEnd = ScrolledToRight,
  }
}
