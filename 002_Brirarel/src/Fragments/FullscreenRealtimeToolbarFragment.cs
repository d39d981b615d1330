using System;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Brirarel.Interfaces;
using Brirarel.Models;
using Brirarel.UIControls.Dialogs;
using Core.Helpers.Storage;
using Manager;

namespace Brirarel.Fragments
{
	/// <summary>
	/// Bottom bar of live video: screenshot, PTZ, archive, user scenarios and quality, each shown as
	/// its bundle argument says. The buttons are handed to the activity as an IRealtimeCommandsListener;
	/// the quality button opens the quality sheet, which tells the activity when it closes.
	/// </summary>
	public class FullscreenRealtimeToolbarFragment : ToolbarFragment, IOnSwitchChannelListener
	{
		public static readonly string PtzOnBundleKey = "com.brirarel.mobile.PtzOn";
		public static readonly string ArchiveAvailable = "com.brirarel.mobile.ArchiveAvailable";
		public static readonly string ScreenshotAvailable = "com.brirarel.mobile.ScreenshotAvailable";
		public static readonly string UserScenariosAvailableBundleKey = "com.brirarel.mobile.UserScenariosAvailable";
		public static readonly string QualityAvailableBundleKey = "com.brirarel.mobile.QualityAvailable";

		private IRealtimeCommandsListener Listener => Context as IRealtimeCommandsListener;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fullscreen_realtime_toolbar, container, false);
			AddButton(view, Resource.Id.button_screenshot, ToolbarButtonType.Screenshot, ScreenshotAvailable,
				() => Listener?.OnScreenshotCommand());
			AddButton(view, Resource.Id.button_ptz, ToolbarButtonType.Ptz, PtzOnBundleKey,
				() => Listener?.OnShowPtzJoystickCommand());
			AddButton(view, Resource.Id.button_archive, ToolbarButtonType.Archive, ArchiveAvailable,
				() => Listener?.OnSwitchToArchive());
			AddButton(view, Resource.Id.button_user_scenarios, ToolbarButtonType.ShowUserScenarios, UserScenariosAvailableBundleKey,
				ShowUserScenarios);
			AddButton(view, Resource.Id.button_quality, ToolbarButtonType.Quality, QualityAvailableBundleKey,
				() => new StreamTypesDialogFragment().Show(Activity.SupportFragmentManager, StreamTypesDialogFragment.DialogTag));
			return view;
		}

		/// <summary>
		/// The archive and quality buttons follow the camera; the screenshot, PTZ and scenario buttons
		/// are set again with the new camera's stream.
		/// </summary>
		public void OnSwitchChannel(Channel channel, IServer currentServer)
		{
			SetToolbarButtonVisibility(ToolbarButtonType.Archive, channel != null && channel.IsArchiveEnabled);
			SetToolbarButtonVisibility(ToolbarButtonType.Quality, channel != null && channel.AllowedRealtime);
		}

		private void AddButton(View view, int buttonId, ToolbarButtonType type, string visibilityKey, Action onClick)
		{
			var button = view.FindViewById<AppCompatImageButton>(buttonId);
			button.Click += (sender, args) => onClick();
			ToolbarButtons[type] = button;
			SetToolbarButtonVisibility(type, Arguments?.GetBoolean(visibilityKey, false) ?? false);
		}

		private async void ShowUserScenarios()
		{
			try
			{
				var listener = Listener;
				if (listener != null)
				{
					await listener.ShowUserScenariosAsync();
				}
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "e2b7f4c0-6a13-4d58-9c8e-1f0a5d3b7e92", "Error while showing user scenarios");
			}
		}
	}
}
