/*
 * Holds a fixed set of manipulator flags, and shows an options dialog built on BaseDialog with the
 * localized Options title and a basic list. The dialog lets the base class handle a click first,
 * then runs the item's own Click action when the item is an OptionListItem.
 */
using System.Collections.Generic;
using Android.App;
using Brirarel.UIControls.Adapters;
using Core.Helpers.Localization;

namespace Brirarel
{
    public class ManipulatorCreationParams
    {
        public bool SupportMoving { get; private set; }
        public bool SupportZooming { get; private set; }
        public bool StepMovingMode { get; private set; }
        public bool SupportDiagonalMoving { get; private set; }
        public bool StepZoomMode { get; private set; }
        /// <summary>
        /// The properties have private setters and are set only here, so the flags cannot change
        /// after construction.
        /// </summary>
        public ManipulatorCreationParams(bool supportMoving, bool supportZooming, bool stepMovingMode, bool supportDiagonalMoving, bool stepZoomMode)
        {
            SupportMoving = supportMoving;
            SupportZooming = supportZooming;
            StepMovingMode = stepMovingMode;
            SupportDiagonalMoving = supportDiagonalMoving;
            StepZoomMode = stepZoomMode;
        }
    }
    public class OptionsDialog : Brirarel.UIControls.Additional.BaseDialog
    {
        public OptionsDialog(Activity context, List<ListItem> items)
            : base(context, LocalizationResource.Options, items, ListViewType.Base)
        {
        }

        protected override void ListItemClick(ListItem selectedItem)
        {
            base.ListItemClick(selectedItem);

            // Any other ListItem type gives null here and gets only the base click handling.
            var optionItem = selectedItem as OptionListItem;
            if (optionItem != null)
            {
                optionItem.Click();
            }
        }
    }
}
