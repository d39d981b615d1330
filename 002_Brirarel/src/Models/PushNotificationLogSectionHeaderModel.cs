/*
 * Section header item for the sectioned push notification log. It supplies the localized title for
 * its time period and the header view type.
 */
using Core.Helpers.Localization;
using Brirarel.Interfaces;
using Brirarel.UIControls.ViewHolders;
using System;
using System.Collections.Generic;

namespace Brirarel.Models
{
    public class PushNotificationLogSectionHeaderModel : ISectionedRecyclerViewItem
    {
        /// <summary>
        /// Filled for each instance from LocalizationResource when the header is created. Only
        /// Today, Yesterday and Earlier have titles, so any other period makes SectionTitle throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<TimePeriod, string> _headers = new Dictionary<TimePeriod, string>()
                                                                   {
                                                                       { TimePeriod.Today, LocalizationResource.Today },
                                                                       { TimePeriod.Yesterday, LocalizationResource.Yesterday },
                                                                       { TimePeriod.Earlier, LocalizationResource.Earlier }
                                                                   };
        /// <summary>
        /// A new Guid for each instance, so two headers for the same period still have distinct
        /// ids.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public PushNotificationLogSectionHeaderModel(TimePeriod timePeriod)
        {
            TimePeriod = timePeriod;
        }

        public TimePeriod TimePeriod { get; }
        public string SectionTitle => _headers[TimePeriod];
        public int ItemType => PushLogSectionViewHolder.Type;
    }
}
