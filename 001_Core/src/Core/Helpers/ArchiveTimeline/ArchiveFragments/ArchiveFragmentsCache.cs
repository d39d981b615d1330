/*
 * Keeps archive fragments in memory behind one lock and sorts them by FromTime after each add that
 * appends. AddFragmentsToCacheAsync drops incoming fragments whose Id or exact span is already
 * held. When an incoming fragment overlaps the outer end of the first or last held fragment, that
 * fragment is stretched; the rest are appended. GetFragmentsForTimeIntervalAsync returns a new
 * list of held fragments that touch a range. Both run on the thread pool. The properties,
 * HasFragmentsForTimeInterval and both workers take _lockObj. Held fragments are the caller's own
 * instances, so a merge changes them in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Helpers.ArchiveTimeline.ArchiveFragments
{
    public class ArchiveFragmentsCache
    {
        #region Public Properties

        public DateTime FirstFragmentFromTime
        {
            get
            {
                lock (_lockObj)
                {
                    // An empty cache gives MaxValue here and MinValue in LastFragmentToTime, so a
                    // "first > from or last < to" check treats an empty cache as covering no
                    // range.
                    return _fragments.Any() ? _fragments.First().FromTime : DateTime.MaxValue;
                }
            }
        }

        public DateTime LastFragmentToTime
        {
            get
            {
                lock (_lockObj)
                {
                    return _fragments.Any() ? _fragments.Last().ToTime : DateTime.MinValue;
                }
            }
        }

        public bool HasFragments
        {
            get
            {
                lock (_lockObj)
                {
                    return _fragments.Any();
                }
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Sorted by FromTime after every add that appends; First and Last are the earliest- and
        /// latest-starting fragments only once that sort has run.
        /// </summary>
        private readonly List<ArchiveFragment> _fragments = new List<ArchiveFragment>();
        private readonly object _lockObj = new object();

        #endregion

        #region Public Methods

        public Task<List<ArchiveFragment>> GetFragmentsForTimeIntervalAsync(DateTime fromTime,
                                                                             DateTime toTime,
                                                                             CancellationToken token)
        {
            // The token also goes to Task.Run, so a token that is already cancelled keeps the read
            // from starting and the task ends cancelled.
            return Task.Run(() => GetFragmentsForTimeInterval(fromTime,
                                                              toTime,
                                                              token),
                            token);
        }

        public Task AddFragmentsToCacheAsync(List<ArchiveFragment> fragments)
        {
            return Task.Run(() =>
            {
                AddFragmentsToCache(fragments);
            });
        }

        #endregion

        #region Private Methods

        private void AddFragmentsToCache(List<ArchiveFragment> fragments)
        {
            lock (_lockObj)
            {
                if (fragments.Any() == false)
                    return;

                var sortNecessary = false;

                foreach (var fragment in fragments)
                {
                    // A fragment is skipped if one with the same Id, or exactly the same FromTime
                    // and ToTime, is already held; a partial overlap is not a duplicate and goes
                    // on to the merge step.
                    var fragmentExist = _fragments.Any(f => f.Id == fragment.Id || f.TimeBoundsEquals(fragment));
                    if (fragmentExist == false)
                    {
                        // Merging may stretch a held fragment instead of adding a new one. During
                        // this loop, appended fragments sit unsorted at the end, so Last can be
                        // one added earlier in the same call.
                        if (MergeWithExistingFragmentsIfNeed(fragment) == false)
                        {
                            _fragments.Add(fragment);
                            sortNecessary = true;
                        }
                    }
                }

                // Sorting uses ArchiveFragment.CompareTo and runs once after the loop, and only
                // when something was appended. A merge only moves the first fragment's start
                // earlier or the last fragment's end later.
                if (sortNecessary)
                    _fragments.Sort();
            }
        }

        private List<ArchiveFragment> GetFragmentsForTimeInterval(DateTime fromTime, DateTime toTime, CancellationToken token)
        {
            lock (_lockObj)
            {
                var result = new List<ArchiveFragment>();

                // Takes fragments lying wholly inside the range plus any that strictly contain
                // fromTime or toTime. Example: for 10:00–11:00 it takes 09:50–10:05 and
                // 10:55–11:10, but not 09:00–10:00, whose end only touches the range.
                var fragmentsForInterval = _fragments.FindAll(f => (f.FromTime >= fromTime && f.ToTime <= toTime)
                                                              || IsWithinTheBounds(fromTime, f.FromTime, f.ToTime)
                                                              || IsWithinTheBounds(toTime, f.FromTime, f.ToTime));
                result.AddRange(fragmentsForInterval);

                if (_fragments.Any() == false)
                    return result;

                var firstFragment = _fragments.First();

                if (IsWithinTheBounds(fromTime, firstFragment.FromTime, firstFragment.ToTime)
                    && _fragments.All(f => f.Id != firstFragment.Id))
                {
                    result.Add(firstFragment);
                }

                var lastFragment = _fragments.Last();
                if (firstFragment.Id != lastFragment.Id &&
                    IsWithinTheBounds(fromTime, lastFragment.FromTime, lastFragment.ToTime)
                    && _fragments.All(f => f.Id != lastFragment.Id))
                {
                    result.Add(lastFragment);
                }

                // Cancellation is checked after the work and still under the lock, so a cancelled
                // read throws OperationCanceledException instead of returning.
                result.Sort();
                token.ThrowIfCancellationRequested();

                return result;
            }
        }

        public bool HasFragmentsForTimeInterval(DateTime fromTime,
                                                 DateTime toTime)
        {
            lock (_lockObj)
            {
                // True when the first fragment starts at or before fromTime and the last ends at
                // or after toTime; gaps between fragments are not checked.
                return _fragments.Any()
                        && _fragments.First().FromTime <= fromTime
                        && _fragments.Last().ToTime >= toTime;
            }
        }

        /// <summary>
        /// The caller must hold _lockObj. Returns true when the fragment was folded into a held one
        /// and so must not be appended.
        /// </summary>
        private bool MergeWithExistingFragmentsIfNeed(ArchiveFragment fragment)
        {
            if (!_fragments.Any())
                return false;

            var firstFragment = _fragments.First();
            // Extends the first fragment backward: first 10:00–10:30 and incoming 09:40–10:10 make
            // first 09:40–10:30. An incoming fragment ending exactly at 10:00 or 10:30 does not
            // merge, because the bounds test is strict.
            if (IsWithinTheBounds(fragment.ToTime,
                                   firstFragment.FromTime,
                                   firstFragment.ToTime)
                && fragment.FromTime < firstFragment.FromTime)
            {
                firstFragment.FromTime = fragment.FromTime;
                return true;
            }

            var lastFragment = _fragments.Last();
            if (firstFragment.Id != lastFragment.Id) //поскольку сортировка может меняться, необходимо убедиться в том, что мы рассматриваем разные фрагменты
            {
                // Extends the last fragment forward the same way: last 12:00–12:30 and incoming
                // 12:20–12:45 make last 12:00–12:45.
                if (IsWithinTheBounds(fragment.FromTime,
                                       lastFragment.FromTime,
                                       lastFragment.ToTime)
                    && fragment.ToTime > lastFragment.ToTime)
                {
                    lastFragment.ToTime = fragment.ToTime;
                    return true;
                }
            }

            return false;
        }

        private static bool IsWithinTheBounds(DateTime time, DateTime fromTimeBound, DateTime toTimeBound)
        {
            // Both ends are exclusive: a time equal to either bound counts as outside.
            return time > fromTimeBound && time < toTimeBound;
        }

        #endregion
    }
}
