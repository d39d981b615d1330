/*
 * Picks the cell template for each list item. Items that are not a ViewsSelectorItemVm, or whose
 * View is null, get AddingButtonTemplate, and all others get ViewTemplate.
 */
using Xamarin.Forms;

namespace Core.Helpers.GUI.VideoMonitoring
{
    internal class ButtonViewItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ViewTemplate { get; set; }
        public DataTemplate AddingButtonTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if ((item as ViewsSelectorItemVm)?.View == null)
            {
                return AddingButtonTemplate;
            }

            return ViewTemplate;
        }
    }
}
