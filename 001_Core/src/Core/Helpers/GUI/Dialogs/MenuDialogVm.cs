/*
 * Backs a Prism dialog that lists menu items and closes on a pick: OnDialogOpened loads the items
 * from the dialog parameters, and SelectMenuActionCommand raises RequestClose carrying the chosen
 * item.
 */
using System;
using System.Collections.Generic;
using Core.Helpers.Services;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Core.Helpers.GUI.Dialogs
{
	public class MenuDialogVm : BaseViewModel, IDialogAware	
	{
		public const string MenuItemsParamName = "MenuItems";

		public MenuDialogVm()
		{
			SelectMenuActionCommand = new Xamarin.Forms.Command(SelectMenuAction);			
		}

		#region Properties

		public System.Windows.Input.ICommand SelectMenuActionCommand { get; }
		public IEnumerable<MenuItem> MenuItems
		{
			get => NotifyPropertyGet(() => MenuItems);
			set => NotifyPropertySet(() => MenuItems, value);
		}

		#endregion

		#region Implementation of IDialogAware

		public event Action<IDialogParameters> RequestClose;

		public void OnDialogOpened(IDialogParameters parameters)
		{
			MenuItems = parameters.GetValue<IEnumerable<MenuItem>>(MenuItemsParamName);
		}

		public bool CanCloseDialog()
		{
			// Closing is never vetoed, so the dialog may close without any selection.
			return true;
		}

		public void OnDialogClosed()
		{
		}

		private void SelectMenuAction(object selectedItem)
		{
			if (selectedItem != null)
			{
				// Callers read the result under "MenuItem"; a null selection raises nothing and
				// leaves the dialog open.
				RequestClose?.Invoke(new DialogParameters{{"MenuItem", selectedItem}});
			}
		}

		#endregion
	}
}
