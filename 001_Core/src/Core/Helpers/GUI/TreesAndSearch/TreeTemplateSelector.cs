/*
 * Picks the item template for a tree list: CheckableChannelsTreeNodeVm items get ChannelsTemplate,
 * and every other item, null included, gets NotificationTemplate.
 */
#region

using Xamarin.Forms;

#endregion

namespace Core.Helpers.GUI.TreesAndSearch
{
  public class TreeTemplateSelector : DataTemplateSelector
  {
    public DataTemplate ChannelsTemplate { get; set; }
    public DataTemplate NotificationTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
      if (item is CheckableChannelsTreeNodeVm) return ChannelsTemplate;

      return NotificationTemplate;
    }
  }
}
