/*
 * Asynchronously fetches the archive fragments between two times, taking the request time as a
 * third argument.
 */
using System;
using System.Threading.Tasks;

namespace Core.Helpers.ArchiveTimeline.ArchiveFragments {
  public interface IArchiveFragmentsProvider {
    Task<FragmentsList> GetArchiveFragmentsAsync(DateTime fromTime, DateTime toTime, DateTime requestTime);
  }
}
