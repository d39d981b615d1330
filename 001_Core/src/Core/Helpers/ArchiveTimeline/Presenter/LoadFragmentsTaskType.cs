/*
 * Selects between fetching fragments from the server only when needed and a forced fetch; both add
 * the results to the cache.
 */
namespace Core.Helpers.ArchiveTimeline.Presenter {
  public enum LoadFragmentsTaskType {
    FetchFragmentsIfNeedFromServerAndAddToCache,
    ForcedFetchFragmentsFromServerAndAddToCache
  }
}
