using Core.Helpers.Helpers;
using Core.Helpers.Storage;

namespace Core.Helpers.GUI.VideoMonitoring
{
    /// <summary>
    /// One tile of the views panel. An item without a view is the tile that adds a new view.
    /// </summary>
    public class ViewsSelectorItemVm : BaseViewModel
    {
        public ViewsSelectorItemVm(GridView view)
        {
            View = view;
        }

        public GridView View { get; }

        public string Name => View?.ViewName;

        public GridType GridType => View?.GridType ?? GridType.None;

        public bool IsServerView => View?.IsServerView ?? false;

        /// <summary>
        /// The view is the one shown on the monitoring tab.
        /// </summary>
        public bool IsActive
        {
            get => NotifyPropertyGet(() => IsActive);
            set => NotifyPropertySet(() => IsActive, value);
        }
    }
}
