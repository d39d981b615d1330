/*
 * Adapts the quick-commands panel to its size. Each size allocation passes the height to
 * QuickCommandsPanelVm, shows the tab image and a taller tab host only on displays over 450 units
 * tall, and centres the grid within a 450-unit width.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.SmartAssistant.Chat {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class QuickCommandsPanelView : ContentView {
		const int MinHeightToTabImageIsVisible = 450;

		public QuickCommandsPanelView() {
			InitializeComponent();
		}

		public bool IsImageVisible {
			get => (bool) GetValue(IsImageVisibleProperty);
			set => SetValue(IsImageVisibleProperty, value);
		}

		protected override void OnSizeAllocated(double width, double height) {
			base.OnSizeAllocated(width, height);
			QuickCommandsPanelVm.PanelHeightInPixels = height;
			// Converts the whole display's height, not the allocated height, from pixels to
			// device-independent units.
			var heightInDip = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
			IsImageVisible = heightInDip > MinHeightToTabImageIsVisible;
			TabHostView.HeightRequest = heightInDip > MinHeightToTabImageIsVisible ? 60 : 23;
			int leftIndent = MinHeightToTabImageIsVisible;
			// For example, a width of 800 gives 175 on each side, while a width of 400 gives a
			// negative value, so the margin becomes zero.
			var leftRightPadding = (width - leftIndent) / 2;
			if (leftRightPadding > 0)
				MainGrid.Margin = new Thickness(leftRightPadding, 0);
			else
				MainGrid.Margin = new Thickness(0);
		}

		void OnPanUpdated(object sender, PanUpdatedEventArgs e) {
		}
	}
}
