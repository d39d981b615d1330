/*
 * Adds a fetch from disk and a flush to disk to the ICache contract.
 */
namespace Core.Helpers.Cache {
  public interface IDualRamDiskCache<TKey, TElement> : ICache<TKey, TElement> {
    void FetchFromDiskSafely();
    void FlushToDiskSafely();
  }
}
