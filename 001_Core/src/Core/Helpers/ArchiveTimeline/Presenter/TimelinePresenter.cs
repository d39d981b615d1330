/*
 * Connects a timeline view to its model and a fragments provider. The constructor subscribes to
 * the view's tap, scroll, long-press, pinch and border events. The handlers keep the model's span,
 * the indicator time and the pre-pinch span in step, and push each change to the view. Every load
 * goes through LoadAndShowFragmentsAsync, which cancels the previous token source, stamps a new
 * task id and runs on the caller's synchronization context. A load fetches from the server, from a
 * private ArchiveFragmentsCache, or both, and only the load holding the latest id may replace the
 * model's fragments.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Helpers.ArchiveTimeline.ArchiveFragments;
using Core.Helpers.ArchiveTimeline.Model;
using Core.Helpers.ArchiveTimeline.View;
using Core.Helpers.Logging;

namespace Core.Helpers.ArchiveTimeline.Presenter
{
    public class TimelinePresenter : ITimelineViewPresenter
    {
        #region Private Fields

        /// <summary>
        /// Private to this presenter; every load path adds server answers here, and the cache-first
        /// path also reads from it.
        /// </summary>
        private readonly ArchiveFragmentsCache _fragmentsCache = new ArchiveFragmentsCache();

        private readonly ITimelineView _timelineView;
        private readonly TimelineModel _timelineModel;
        private readonly IArchiveFragmentsProvider _archiveFragmentsProvider;
        private readonly ILogger _logger;
        /// <summary>
        /// Span at the last pinch end or SetTimeBorders call. ScaleTimeline scales from this span
        /// rather than from the current one, so each step of a pinch replaces the previous step
        /// instead of stacking on it.
        /// </summary>
        private DateTime _fromTimeBeforeScaling;
        private DateTime _toTimeBeforeScaling;
        /// <summary>
        /// Indicator time re-applied after each scale step, because the indicator's place on screen
        /// depends on the borders.
        /// </summary>
        private DateTime _indicatorPositionBeforeScaling;
        /// <summary>
        /// Time of the last forced load started by LoadAdditionalFragmentsIfNeed; together with the
        /// 15 s delay it throttles those loads.
        /// </summary>
        private DateTime _lastAdditionalFragmentsLoadAttempt;
        private TimeSpan _additionalFragmentsLoadDelay = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Id of the newest load; OnFragmentsLoaded shows results only from the load holding this
        /// id.
        /// </summary>
        private Guid _lastShowFragmentsTaskId = Guid.Empty;

        private CancellationTokenSource _tokenSource = new CancellationTokenSource();

        #endregion

        #region Properties

        private TimeSpan TimeScaleBeforeScaling => _toTimeBeforeScaling - _fromTimeBeforeScaling;

        /// <summary>
        /// True while the user has moved the indicator off screen by scrolling or pinching; while
        /// it is set, the presenter does not scroll back to follow the indicator.
        /// </summary>
        public bool TimelineScrolledByUser { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the picked time after a tap or a long-press end, once the indicator has
        /// moved there.
        /// </summary>
        public event Action<DateTime> NewArchiveTimeRequested;

        public event Action LongPressBegan;

        public event Action<DateTime> LongPressEnded;

        #endregion

        #region .Ctor

        public TimelinePresenter(ITimelineView timelineView,
                                 TimelineModel timelineModel,
                                 IArchiveFragmentsProvider archiveFragmentsProvider,
                                 ILogger logger)
        {
            _timelineView = timelineView;
            _timelineModel = timelineModel;
            _archiveFragmentsProvider = archiveFragmentsProvider;
            _logger = logger;

            _fromTimeBeforeScaling = timelineModel.FromTime;
            _toTimeBeforeScaling = timelineModel.ToTime;
            // Set 15 s ahead. With the check in LoadAdditionalFragmentsIfNeed, the first such load
            // therefore waits 30 s: for a presenter built at 12:00:00, loads are allowed from
            // 12:00:30.
            _lastAdditionalFragmentsLoadAttempt = DateTime.Now.AddMilliseconds(_additionalFragmentsLoadDelay.TotalMilliseconds);

            _timelineView.Tapped += TimelineViewTapped;
            _timelineView.OnScrolled += TimelineViewOnScrolled;
            _timelineView.LongPressBegan += RaiseLongPressBegan;
            _timelineView.LongPressEnded += RaiseLongPressEnded;
            _timelineView.PinchGestureRecognized += OnPinchGestureRecognized;
            _timelineView.PinchGestureEnded += OnPinchGestureEnded;
            _timelineView.TimelineScrolledToBorder += OnTimelineScrolledToBorder;

            // Pushes the model's initial span to the view after the handlers are attached.
            _timelineView.UpdateTimeBorders(timelineModel.FromTime,
                                            timelineModel.ToTime);
        }

        #endregion

        #region Public Methods

        public Task LoadAndShowFragmentsAsync(LoadFragmentsTaskType taskType)
        {
            // Cancelling the previous source stops that load's cache reads; its shown results are
            // also fenced off by the new task id.
            try
            {
                _tokenSource.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }

            _tokenSource = new CancellationTokenSource();
            var taskId = Guid.NewGuid();

            // Stamped before the task is created, so any older load still running fails the id
            // check in OnFragmentsLoaded.
            _lastShowFragmentsTaskId = taskId;

            return CreateNewLoadFragmentsTask(taskId,
                                              taskType);
        }

        public void SetTimeBorders(DateTime fromTime,
                                   DateTime toTime)
        {
            _timelineModel.FromTime = fromTime;
            _timelineModel.ToTime = toTime;

            // Also resets the pinch base, so the next pinch scales from these borders.
            _fromTimeBeforeScaling = fromTime;
            _toTimeBeforeScaling = toTime;

            _timelineView.UpdateTimeBorders(fromTime,
                                            toTime);
        }

        public void SetPositionOnTimeline(DateTime position)
        {
            // A programmatic move clears the user-scrolled flag, so the timeline follows the
            // indicator again.
            TimelineScrolledByUser = false;
            _timelineView.UpdatePositionIndicator(position);

            _indicatorPositionBeforeScaling = position;
        }

        /// <summary>
        /// async void: exceptions are logged here and do not reach the caller.
        /// </summary>
        public async void ScrollTimelineToTime(DateTime time)
        {
            try
            {
                TimelineScrolledByUser = false;
                // Centres a span of MaximumTimeScaleInMs on the time: with 3,600,000 ms and 12:00
                // the borders become 11:30 to 12:30. Fragments for that span are then fetched from
                // the server.
                var timeScaleInMs = _timelineModel.MaximumTimeScaleInMs;

                SetTimeBorders(time.AddMilliseconds(-timeScaleInMs / 2),
                               time.AddMilliseconds(timeScaleInMs / 2));

                _timelineView.ScrollToPosition(time,
                                               true);

                await LoadAndShowFragmentsAsync(LoadFragmentsTaskType.ForcedFetchFragmentsFromServerAndAddToCache);

            }
            catch (Exception e)
            {
                _logger.LogError(e,
                                 "ad7b8999-8229-4e1d-941c-f1c361c8fb9f",
                                 $"fail scroll timeline to date = {time}",
                                 isVisibleForUser: false);
            }
        }

        public void ChangeTimelineVisibility(bool visible)
        {
            _timelineView.ChangeVisibility(visible);
        }

        public void SetPositionOfPositionIndicator(DateTime timestamp)
        {
            try
            {
                // The order matters: the time is stored for later scale steps, then drawn, then
                // the view may scroll, and only then may a load start.
                _indicatorPositionBeforeScaling = timestamp;
                _timelineView.UpdatePositionIndicator(timestamp);
                ScrollTimelineToMakePositionIndicatorVisibleIfNeed(timestamp);
                // Not awaited; it applies its own throttle and logs its own failures.
                LoadAdditionalFragmentsIfNeed(timestamp);
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                                 "ad7b44uu-8229-4e1d-941c-f1c361c8fb9f",
                                 "fail set position of position indicator",
                                 isVisibleForUser: false);
            }
        }

        #endregion

        #region Private Methods

        private Task CreateNewLoadFragmentsTask(Guid newTaskId,
                                                LoadFragmentsTaskType taskType)
        {
            // Captured so this load keeps using, and later disposes, the source it started with,
            // even after LoadAndShowFragmentsAsync replaces the field.
            var tokenSource = _tokenSource;

            // Runs on the scheduler of the caller's synchronization context, so a caller without
            // one gets an InvalidOperationException. The task returned is StartNew's outer task,
            // which completes when the async lambda first yields while the load goes on.
            return Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Borders are read when the task runs, so a change made after the request is
                    // still picked up.
                    var fromTime = _timelineModel.FromTime;
                    var toTime = _timelineModel.ToTime;

                    _timelineView.ChangeLoadingIndicatorState(LoadingIndicatorState.Loading);

                    FragmentsList newFragments;

                    switch (taskType)
                    {
                        //пойдем прямо на сервер и запросим фрагменты для последнего экрана. Старые фрагменты отбрасываются.
                        case LoadFragmentsTaskType.ForcedFetchFragmentsFromServerAndAddToCache:
                            // DateTime.MaxValue is the request time used when the server's answer
                            // carries none.
                            newFragments = await _archiveFragmentsProvider.GetArchiveFragmentsAsync(fromTime, toTime, DateTime.MaxValue);
                            //добавляем фрагменты в кеш
                            await _fragmentsCache.AddFragmentsToCacheAsync(newFragments.Fragments);
                            OnFragmentsLoaded(newFragments.Fragments, newTaskId);
                            return;

                        //смотрим что у нас есть в кеше. Если кеш может закрыть наш запрос, то то работаемся из него
                        case LoadFragmentsTaskType.FetchFragmentsIfNeedFromServerAndAddToCache:
                            // Coverage is judged only by the first fragment's start and the last
                            // fragment's end. Each property takes the lock separately, so the
                            // cache can change between the two reads.
                            if (_fragmentsCache.HasFragments)//в кеш есть фрагменты
                            {
                                //текущий запрос нельзя целиком обслужить из кеша.
                                if (_fragmentsCache.FirstFragmentFromTime > fromTime
                                    || _fragmentsCache.LastFragmentToTime < toTime)
                                {
                                    //идем на сервер и получаем фрагменты для последнего запрошенного отрезка
                                    newFragments = await _archiveFragmentsProvider.GetArchiveFragmentsAsync(fromTime, toTime, DateTime.MaxValue);
                                    //добавляем фрагменты к кеше
                                    await _fragmentsCache.AddFragmentsToCacheAsync(newFragments.Fragments);

                                    OnFragmentsLoaded(newFragments.Fragments, newTaskId);
                                }
                                else//попьтаемся закрыть запрос из кеша
                                {
                                    // Cache path: the cached fragments are shown at once, then the
                                    // server is asked anyway and the cache is read again. The
                                    // second, fresher result replaces the first, and both go
                                    // through the task-id check.
                                    var fragmentsFromCache = await _fragmentsCache.GetFragmentsForTimeIntervalAsync(fromTime,
                                                                                                                    toTime,
                                                                                                                    tokenSource.Token);
                                    OnFragmentsLoaded(fragmentsFromCache, newTaskId);

                                    // Hidden after the first show, so the background refresh does
                                    // not appear as loading.
                                    _timelineView.ChangeLoadingIndicatorState(LoadingIndicatorState.Hidden);

                                    //обновляем кеш
                                    newFragments = await _archiveFragmentsProvider.GetArchiveFragmentsAsync(fromTime, toTime, DateTime.MaxValue);
                                    await _fragmentsCache.AddFragmentsToCacheAsync(newFragments.Fragments);

                                    //обновляем фрагменты после обновления кеша
                                    fragmentsFromCache = await _fragmentsCache.GetFragmentsForTimeIntervalAsync(fromTime,
                                                                                                                toTime,
                                                                                                                tokenSource.Token);
                                    OnFragmentsLoaded(fragmentsFromCache, newTaskId);
                                }
                            }
                            else//в кеше нет фрагментов
                            {
                                //идем на сервер и получаем фрагменты для последнего запрошенного отрезка
                                newFragments = await _archiveFragmentsProvider.GetArchiveFragmentsAsync(fromTime, toTime, DateTime.MaxValue);
                                //добавляем фрагменты в кеш
                                await _fragmentsCache.AddFragmentsToCacheAsync(newFragments.Fragments);

                                OnFragmentsLoaded(newFragments.Fragments, newTaskId);
                            }

                            return;
                    }
                }
                catch (Exception e)
                {
                    // A cancelled cache read also ends up here as OperationCanceledException and
                    // is logged like a failure.
                    _logger.LogError(e,
                                     "ad7b11gg-8229-4e1d-941c-f1c361c8fb9f",
                                     "fail Create New Load FragmentsTask",
                                     isVisibleForUser: false);
                }
                finally
                {
                    // Runs on every exit, including the returns after a forced or cache load.
                    _timelineView.ChangeLoadingIndicatorState(LoadingIndicatorState.Hidden);
                    // Disposes the source this load was started with; the catch in
                    // LoadAndShowFragmentsAsync tolerates cancelling it afterwards.
                    tokenSource.Dispose();
                }

            },
                    _tokenSource.Token,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }


        public async void ViewAppear()
        {
            try
            {
                // Clears the shown fragments first, so fragments from an earlier showing are not
                // drawn while the forced load runs.
                _timelineModel.Fragments = new System.Collections.Generic.List<ArchiveFragment>();
                _timelineView.ShowFragments(_timelineModel.Fragments);

                await LoadAndShowFragmentsAsync(LoadFragmentsTaskType.ForcedFetchFragmentsFromServerAndAddToCache);
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                                 "hh7b11gg-8229-4e1d-941c-f1c361c8fb9f",
                                 "error while view appear",
                                 isVisibleForUser: false);
            }
        }

        private void OnFragmentsLoaded(System.Collections.Generic.List<ArchiveFragment> fragments,
                                       Guid taskId)
        {
            //если задача не отменена и поиск фрагментов был завершен в рамках последнего запроса - отображаем фрагменты
            if (_lastShowFragmentsTaskId == taskId)
            {
                // The list is stored as it is. Fragments the cache appended from a server answer
                // are the same instances, so a later merge in the cache changes their bounds here
                // too.
                _timelineModel.Fragments = fragments;
                _timelineView.ShowFragments(_timelineModel.Fragments);
            }
        }

        private void ScaleTimeline(double scaleFactor,
                                   double scaleLocation)
        {
            var currentTimeScaleInMs = TimeScaleBeforeScaling.TotalMilliseconds;
            // Example: a base of 3,600,000 ms and a factor of 2 give 1,800,000 ms; a factor below
            // 1 widens the span.
            var desiredTimeScale = currentTimeScaleInMs / scaleFactor;

            // A span at or beyond either limit is ignored, and the timeline stays as it was.
            if (desiredTimeScale <= _timelineModel.MinimumTimeScaleInMs
                || desiredTimeScale >= _timelineModel.MaximumTimeScaleInMs)
                return;

            var timeShiftInMs = currentTimeScaleInMs - desiredTimeScale;

            // The pinch point keeps its time. Example: with a 60 min base, factor 2 and the finger
            // at 100 of 400 px, the shrink is 30 min. FromTime moves +7.5 min and ToTime -22.5
            // min, and the time under the finger stays base start +15 min.
            var fractionByX = scaleLocation / _timelineView.WidthInPixels;
            var fractionFromRight = 1 - fractionByX;

            _timelineModel.FromTime = _fromTimeBeforeScaling.AddMilliseconds(fractionByX * timeShiftInMs);
            _timelineModel.ToTime = _toTimeBeforeScaling.AddMilliseconds(-fractionFromRight * timeShiftInMs);

            _timelineView.UpdateTimeBorders(_timelineModel.FromTime,
                                            _timelineModel.ToTime);

            // Re-places the indicator for the new borders; this may scroll the view or start a
            // load.
            SetPositionOfPositionIndicator(_indicatorPositionBeforeScaling);

            // Set after the indicator step, so that step's follow check saw the previous value.
            TimelineScrolledByUser = true;
        }

        private void ScrollTimelineToMakePositionIndicatorVisibleIfNeed(DateTime currentPosition)
        {
            // Does nothing while the indicator is on screen or the user has scrolled it away.
            if (!_timelineView.IsPositionIndicatorGoneFromScreen())
                return;

            if (TimelineScrolledByUser)
                return;

            // If the position is outside the borders (edges included), the span is recentred on it
            // and a forced load starts. In both cases the view then scrolls to the position.
            if (currentPosition <= _timelineModel.FromTime
                || currentPosition >= _timelineModel.ToTime)
                ScrollTimelineToTime(currentPosition);

            _timelineView.ScrollToPosition(currentPosition,
                                           true);
        }

        private async void LoadAdditionalFragmentsIfNeed(DateTime timestamp)
        {
            try
            {
                // Throttle: returns until 15 s have passed since the last attempt.
                if (_lastAdditionalFragmentsLoadAttempt.AddMilliseconds(_additionalFragmentsLoadDelay.TotalMilliseconds)
                    > DateTime.Now)
                {
                    return;
                }

                // Inclusive test against the shown fragments; a time already covered needs no
                // load.
                var newTimeIsOutOfBounds = !_timelineModel.Fragments
                                                          .Any(f => timestamp >= f.FromTime
                                                                    && timestamp <= f.ToTime);
                if (newTimeIsOutOfBounds)
                {
                    // Stamped before awaiting, so calls made during the load fall under the
                    // throttle.
                    _lastAdditionalFragmentsLoadAttempt = DateTime.Now;
                    await LoadAndShowFragmentsAsync(LoadFragmentsTaskType.ForcedFetchFragmentsFromServerAndAddToCache);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                                 "hh7b11gg-8229-4e1d-941c-f1c666c8fb88",
                                 $"fail load additional fragments = {timestamp}",
                                 isVisibleForUser: false);
            }
        }
        private void ShiftTimeBorders(ScrollDirection direction)
        {
            // Moves both borders by half the span and keeps its length: 10:00–11:00 moved Left
            // becomes 09:30–10:30, and any other direction gives 10:30–11:30.
            var timeScaleInMs = _timelineModel.TimeScale.TotalMilliseconds;
            var newFromTime = _timelineModel.FromTime;
            var newToTime = _timelineModel.ToTime;

            switch (direction)
            {
                case ScrollDirection.Left:
                    newToTime = newToTime.AddMilliseconds(-timeScaleInMs / 2);
                    newFromTime = newFromTime.AddMilliseconds(-timeScaleInMs / 2);
                    break;
                default:
                    newToTime = newToTime.AddMilliseconds(timeScaleInMs / 2);
                    newFromTime = newFromTime.AddMilliseconds(timeScaleInMs / 2);
                    break;
            }

            // Goes through SetTimeBorders, so the pinch base and the view follow.
            SetTimeBorders(newFromTime,
                           newToTime);
        }

        private void OnPinchGestureEnded()
        {
            // The finished pinch's span becomes the base for the next one.
            _fromTimeBeforeScaling = _timelineModel.FromTime;
            _toTimeBeforeScaling = _timelineModel.ToTime;

            // The flag stays set only if the pinch left the indicator off screen.
            TimelineScrolledByUser = _timelineView.IsPositionIndicatorGoneFromScreen();
        }

        private void OnPinchGestureRecognized(object sender,
                                              PinchGestureEventArgs args)
        {
            ScaleTimeline(args.ScaleFactor,
                          args.Location);
        }

        private void TimelineViewOnScrolled()
        {
            // Scrolling the indicator back on screen clears the flag again.
            TimelineScrolledByUser = _timelineView.IsPositionIndicatorGoneFromScreen();
        }

        private bool CheckIfNeedToLoadArchiveFragments(ScrollDirection direction)
        {
            // With nothing shown, a load is always needed.
            if (_timelineModel.Fragments.Count == 0)
                return true;

            //получаем время начала первого и время конца последнего фрагмента
            var firstFragmentFirstTime = _timelineModel.Fragments.Min(f => f.FromTime);
            var lastFragmentLastTime = _timelineModel.Fragments.Max(f => f.FromTime);

            //проверяем, фрагмент находится в границах запрашиваемого в данный момент отрезка
            switch (direction)
            {
                // Left: no load while the timeline still starts after the earliest shown fragment
                // start.
                case ScrollDirection.Left:
                    //начало временной линии еще не дошло до конца фрагмента - прекращаем работу
                    if (_timelineModel.FromTime > firstFragmentFirstTime)
                        return false;
                    break;
                default:
                    //конец временной линии еще не дошло до начала фрагмента - прекращаем работу
                    if (_timelineModel.ToTime < lastFragmentLastTime)
                        return false;
                    break;
            }

            return true;
        }

        private void TimelineViewTapped(DateTime positionInView)
        {
            // Moving the indicator first also clears the user-scrolled flag before listeners hear
            // of the new time.
            SetPositionOnTimeline(positionInView);
            RaiseNewArchiveTimeRequested(positionInView);
        }

        private void RaiseNewArchiveTimeRequested(DateTime requestedTime)
        {
            NewArchiveTimeRequested?.Invoke(requestedTime);
        }

        private void RaiseLongPressBegan()
        {
            LongPressBegan?.Invoke();
        }

        private void RaiseLongPressEnded(DateTime position)
        {
            // Same steps as a tap, and LongPressEnded is raised last.
            SetPositionOnTimeline(position);
            RaiseNewArchiveTimeRequested(position);
            LongPressEnded?.Invoke(position);
        }

        private async void OnTimelineScrolledToBorder(object sender,
                                                      TimelineScrolledToBorderEventArgs args)
        {
            try
            {
                // Read before the shift, because the new borders change where the indicator maps;
                // it is put back afterwards.
                var previousPosition = _timelineView.GetCurrentPosition();

                ShiftTimeBorders(args.ScrollDirection);
                _timelineView.UpdateTimeBorders(_timelineModel.FromTime,
                                                _timelineModel.ToTime);

                _timelineView.UpdatePositionIndicator(previousPosition);
                // Jumps without animation to the time the view reported.
                _timelineView.ScrollToPosition(args.CurrentTime,
                                               animated: false);

                // Uses the cache-first load, so a span the cache already covers is shown without
                // waiting for the server.
                if (CheckIfNeedToLoadArchiveFragments(args.ScrollDirection))
                    await LoadAndShowFragmentsAsync(LoadFragmentsTaskType.FetchFragmentsIfNeedFromServerAndAddToCache);
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                                 "hh7b11gg-8kk9-78jy-941c-f1c666c8fb9f",
                                 $"OnTimelineScrolledToBorder; time = {args.CurrentTime}; scrollDirection = {args.ScrollDirection}",
                                 isVisibleForUser: false);
            }
        }

        #endregion
    }
}
