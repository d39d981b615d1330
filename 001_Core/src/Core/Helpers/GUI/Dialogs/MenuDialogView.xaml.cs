/*
 * Dialog view that, after each size allocation, sizes itself through DialogSizeHelper from the
 * item count of its MenuDialogVm binding context.
 */
using System.Linq;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Dialogs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuDialogView : AnimatedDialogView
	{
		public MenuDialogView()
		{
			InitializeComponent();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			var viewModel = BindingContext as MenuDialogVm;
			// With any other context, or none yet, the measuring is skipped.
			if (viewModel == null) return;

			int itemsCount = viewModel.MenuItems.Count();
			DialogSizeHelper.MeasureSize(this, itemsCount);
		}
	}
}
