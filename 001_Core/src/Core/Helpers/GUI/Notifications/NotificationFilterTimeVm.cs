/*
 * View model for a page that edits a time-range filter on notification messages. Initialize takes
 * the filter from the navigation parameters under TimeFilter and splits its optional start and end
 * into date fields, time fields and a "selected" flag for each. Each date or time setter
 * revalidates the interval. SaveFilter recombines date and time, writes both bounds through
 * SetNewTimeFilter and navigates back. SaveFilter uses the filter stored by Initialize, so
 * Initialize must run first.
 */
using System;
using System.Windows.Input;
using Core.Helpers.Logging;
using Core.Helpers.PushNotification;
using Prism.Navigation;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Notifications
{
    public class NotificationFilterTimeVm : BaseViewModel, IInitialize
    {
        /// <summary>
        /// Navigation parameter key under which the caller passes the time filter to this page.
        /// </summary>
        public const string TimeFilter = "TimeFilter";
        private readonly ILogger _logger;
        private readonly INavigationService _navigationService;
        private NotificationFilterByTime _notificationFilterByTime;

        public NotificationFilterTimeVm(INavigationService navigationService, ILogger logger)
        {
            _navigationService = navigationService;
            _logger = logger;
            ClearFilterCommand = new Command(ClearFilter);
            SaveFilterCommand = new Command(SaveFilter);

            IsDateTimeCorrect = true;
        }
        public ICommand SaveFilterCommand { get; }
        public ICommand ClearFilterCommand { get; }
        public TimeSpan TimeStart
        {
            get => NotifyPropertyGet(() => TimeStart);
            set
            {
                NotifyPropertySet(() => TimeStart, value);
                CheckDateTimeInterval();
            }
        }
        public DateTime DateStart
        {
            get => NotifyPropertyGet(() => DateStart);
            set
            {
                NotifyPropertySet(() => DateStart, value);
                CheckDateTimeInterval();
            }
        }

        public TimeSpan TimeEnd
        {
            get => NotifyPropertyGet(() => TimeEnd);
            set
            {
                NotifyPropertySet(() => TimeEnd, value);
                CheckDateTimeInterval();
            }
        }
        public DateTime DateEnd
        {
            get => NotifyPropertyGet(() => DateEnd);
            set
            {
                NotifyPropertySet(() => DateEnd, value);
                CheckDateTimeInterval();
            }
        }

        /// <summary>
        /// Changing either selection flag does not call CheckDateTimeInterval, so IsDateTimeCorrect
        /// keeps its last value until a date or time changes.
        /// </summary>
        public bool DateTimeStartSelected
        {
            get => NotifyPropertyGet(() => DateTimeStartSelected);
            set => NotifyPropertySet(() => DateTimeStartSelected, value);
        }

        public bool DateTimeEndSelected
        {
            get => NotifyPropertyGet(() => DateTimeEndSelected);
            set => NotifyPropertySet(() => DateTimeEndSelected, value);
        }

        public bool IsDateTimeCorrect
        {
            get => NotifyPropertyGet(() => IsDateTimeCorrect);
            set => NotifyPropertySet(() => IsDateTimeCorrect, value);
        }

        public void Initialize(INavigationParameters parameters)
        {
            // The cast requires the stored value to be a NotificationFilterByTime; any other
            // IFilter implementation throws here. On null, every property keeps its default.
            _notificationFilterByTime = (NotificationFilterByTime)parameters.GetValue<IFilter<INotificationMessage>>(TimeFilter);
            if (_notificationFilterByTime == null) return;

            var startFilter = _notificationFilterByTime.DateTimeFilterStart;
            if (startFilter == null)
            {
                // An unset bound shows the current date and time with the flag off, so saving
                // without selecting it writes null.
                DateStart = DateTime.Today;
                TimeStart = DateTime.Now.TimeOfDay;
                DateTimeStartSelected = false;
            }
            else
            {
                // The flag is set before the date and time so their setters pass the interval
                // check once both flags are on; the last setter call gives the final result.
                DateTimeStartSelected = true;
                DateStart = startFilter.Value.Date;
                TimeStart = startFilter.Value.TimeOfDay;
            }

            
            var endFilter = _notificationFilterByTime.DateTimeFilterEnd;
            if (endFilter == null)
            {
                DateEnd = DateTime.Today;
                TimeEnd = DateTime.Now.TimeOfDay;
                DateTimeEndSelected = false;
            }
            else
            {
                DateTimeEndSelected = true;
                DateEnd = endFilter.Value.Date;
                TimeEnd = endFilter.Value.TimeOfDay;
            }
        }
        /// <summary>
        /// Because the method is async void, the try block is what catches failures from
        /// SetNewTimeFilter and GoBackAsync.
        /// </summary>
        async void SaveFilter()
        {
            try
            {
                DateTime? dateTimeFilterStart = null;
                if (DateTimeStartSelected)
                {
                    // The time is added to DateStart, so midnight plus 14:30 becomes
                    // 14:30 of that day. That sum is what gets saved.
                    dateTimeFilterStart = DateStart.Add(TimeStart);
                }
                DateTime? dateTimeFilterEnd = null;
                if (DateTimeEndSelected)
                {
                    dateTimeFilterEnd = DateEnd.Add(TimeEnd);
                }
                // An unselected bound is passed as null.
                _notificationFilterByTime.SetNewTimeFilter(dateTimeFilterStart, dateTimeFilterEnd);
                await _navigationService.GoBackAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "d235e029-4e7f-4594-a1b3-1eb10c05bdfe", "error while save filters and go back", false);
            }
        }

        /// <summary>
        /// Only the flags are cleared; the dates and times stay, so selecting a bound again
        /// restores them. IsDateTimeCorrect is reset here because the check does nothing while a
        /// flag is off.
        /// </summary>
        private void ClearFilter()
        {
            DateTimeEndSelected = false;
            DateTimeStartSelected = false;
            IsDateTimeCorrect = true;
        }

        private void CheckDateTimeInterval()
        {
            // If either bound is unselected, IsDateTimeCorrect keeps whatever it held before.
            if (!DateTimeStartSelected || !DateTimeEndSelected)
                return; // минимум одна дата не выбрана

            var dtStart = DateStart.Add(TimeStart);
            var dtEnd = DateEnd.Add(TimeEnd);
            // Example with the current time at 12:00: start 09:00 and end 10:00 today gives true.
            // End 13:00 gives false because it is in the future. Equal start and end also give
            // false.
            IsDateTimeCorrect = dtStart < dtEnd && dtStart <= DateTime.Now && dtEnd <= DateTime.Now;
        }
    }
}
