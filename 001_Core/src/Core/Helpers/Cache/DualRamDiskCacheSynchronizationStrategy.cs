/*
 * Names the two ways to sync the RAM and disk caches: rewrite the RAM data or update the disk
 * data.
 */
namespace Core.Helpers.Cache {
  public enum DualRamDiskCacheSynchronizationStrategy {
    RewriteRamData,
    UpdateDiskData
  }
}
