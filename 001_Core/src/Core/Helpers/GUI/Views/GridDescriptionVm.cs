/*
 * Wraps a GridDescription for binding, exposing its type and name as read-only pass-throughs and
 * adding an IsSelected flag that raises change notifications through the BaseViewModel helpers.
 */
using Core.Helpers.Helpers;
using Core.Helpers.Util;

namespace Core.Helpers.GUI.Views
{
    public class GridDescriptionVm : BaseViewModel
    {
        public GridDescriptionVm(GridDescription gridDescription)
        {
            GridDescription = gridDescription;
        }

        public GridDescription GridDescription { get; }

        public GridType GridType => GridDescription.GridType;

        public string GridName => GridDescription.Name;

        public bool IsSelected
        {
            get => NotifyPropertyGet(() => IsSelected);
            set => NotifyPropertySet(() => IsSelected, value);
        }
    }
}
