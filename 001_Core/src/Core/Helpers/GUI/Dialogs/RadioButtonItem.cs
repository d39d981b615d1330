/*
 * Plain data for one dialog option: its label and selection flag.
 */
namespace Core.Helpers.GUI.Dialogs
{
  public class RadioButtonItem
  {
    public string Text { get; set; }

    public bool IsSelected { get; set; } = false;
  }
}
