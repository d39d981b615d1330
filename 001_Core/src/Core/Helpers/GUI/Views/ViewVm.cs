/*
 * Wraps one GridView as a bindable row. The constructor copies the grid type, name and server flag
 * into notifying properties and builds the channel-count caption. UpdateView writes changes into
 * the wrapped GridView first, then re-reads GridType and the caption from it.
 */
using System;
using System.Collections.Generic;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.Storage;
using Core.Helpers.Util;

namespace Core.Helpers.GUI.Views
{
    public class ViewVm : BaseViewModel
    {
        public ViewVm(GridView view)
        {
            View = view;
            GridType = view.GridType;
            ViewName = view.ViewName;
            IsServerView = view.IsServerView;
            FillChannelsCount();
        }

        public GridView View { get; }
        public GridType GridType { get => NotifyPropertyGet(() => GridType); private set => NotifyPropertySet(() => GridType, value); }
        public string ChannelsCount { get => NotifyPropertyGet(() => ChannelsCount); set => NotifyPropertySet(() => ChannelsCount, value); }
        public string ViewName { get => NotifyPropertyGet(() => ViewName); set => NotifyPropertySet(() => ViewName, value); }
        public bool IsServerView { get => NotifyPropertyGet(() => IsServerView); set => NotifyPropertySet(() => IsServerView, value); }
        public int Index { get => NotifyPropertyGet(() => Index); set => NotifyPropertySet(() => Index, value); }
        public bool IsActiveView { get => NotifyPropertyGet(() => IsActiveView); set => NotifyPropertySet(() => IsActiveView, value); }
        /// <summary>
        /// Read straight from the wrapped View's Cameras map on every access rather than stored as
        /// a notifying property.
        /// </summary>
        public IEnumerable<Guid> ChannelsIds => View.Cameras.Values;

        /// <summary>
        /// The name and grid go into View before GridType and the caption are re-read, so both
        /// follow the updated grid.
        /// </summary>
        public void UpdateView(GridDescription gridDescription, IList<Guid> channelsIds, string viewName)
        {
            View.ViewName = viewName;
            View.UpdateGrid(gridDescription, channelsIds);
            GridType = View.GridType;
            FillChannelsCount();
        }

        /// <summary>
        /// For example, with three cameras the caption becomes the localized ChannelsCount text
        /// followed by ": 3".
        /// </summary>
        private void FillChannelsCount()
        {
            ChannelsCount = $"{LocalizationResource.ChannelsCount}: {View.Cameras.Count}";
        }
    }
}
