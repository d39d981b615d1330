/*
 * Prism dialog view model that, when opened, takes its radio button items from the dialog
 * parameters, and closes the dialog when the select command runs with a non-null item, handing
 * that item back under the "RadioButtonItem" key.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

using Prism.Services.Dialogs;

namespace Core.Helpers.GUI.Dialogs
{
  public class RadioButtonDialogVm : BaseViewModel, IDialogAware
  {
    /// <summary>
    /// Key the caller must use when passing the items to this dialog.
    /// </summary>
    public const string SettingsItemsParamName = "SettingsItems";

    public ICommand SelectItemCommand { get; }

    public IEnumerable<RadioButtonItem> SettingsItems { get => NotifyPropertyGet(() => SettingsItems); set => NotifyPropertySet(() => SettingsItems, value); }

    public RadioButtonDialogVm()
    {
      SelectItemCommand = new Command(SelectItem);
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
      SettingsItems = parameters.GetValue<IEnumerable<RadioButtonItem>>(SettingsItemsParamName);
    }

    private void SelectItem(object selectedItem)
    {
      // A null argument leaves the dialog open and returns nothing.
      if (selectedItem != null)
        RequestClose?.Invoke(new DialogParameters() { { "RadioButtonItem", selectedItem } });
    }

    public event System.Action<IDialogParameters> RequestClose;

    public bool CanCloseDialog() { return true; }
    public void OnDialogClosed() { }
  }
}
