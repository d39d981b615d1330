/*
 * A popup page whose whole content is an empty absolute layout with a tap recognizer, so a tap
 * anywhere on that layout raises BackgroundTapped for subscribers.
 */
using System;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace Core.Helpers.Services
{
	class CustomPopupPage : PopupPage
	{
		public event EventHandler BackgroundTapped;

		public CustomPopupPage()
		{
			AbsoluteLayout layout = new AbsoluteLayout();

			TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += OnBackgroundTapped;
			layout.GestureRecognizers.Add(tapGestureRecognizer);

			Content = layout;
		}

		void OnBackgroundTapped(object sender, EventArgs e)
		{
			BackgroundTapped?.Invoke(this, EventArgs.Empty);
		}
	}
}
