/*
 * Code-behind for a XAML view whose NativeLabel handler appends a fixed word to the label's
 * screen-reader name.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.Accessibility
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AccessibilityValue : ContentView
	{
		public AccessibilityValue()
		{
			
			InitializeComponent();
			

		}

		void NativeLabel_BindingContextChanged(object sender, EventArgs e)
		{
			var label = this.FindByName<Label>("NativeLabel");
			var text = AutomationProperties.GetName(label);
			// Each binding context change appends the suffix again, onto whatever name the label
			// already has.
			AutomationProperties.SetName(label, $"{text}, Кнопка");

		}
	}
}
