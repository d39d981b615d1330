using System;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Brirarel.Interfaces;
using Brirarel.Models;
using Brirarel.Util;

namespace Brirarel.Fragments
{
	/// <summary>
	/// Bottom bar of archive playback: backward, pause or play, forward, back to live video and
	/// screenshot, handed to the activity as an IArchiveCommandsListener. While it is shown, the time
	/// of each frame the player receives goes on to the activity, which shows it and resumes from it.
	/// </summary>
	public class FullscreenArchiveToolbarFragment : ToolbarFragment
	{
		public static readonly string ServersStorageIdBundleKey = "com.brirarel.mobile.ArchiveServersStorageId";
		public static readonly string CameraIdBundleKey = "com.brirarel.mobile.ArchiveCameraId";
		public static readonly string ArchiveDateBundleKey = "com.brirarel.mobile.ArchiveDate";
		public static readonly string ScreenshotAvailableBundleKey = "com.brirarel.mobile.ArchiveScreenshotAvailable";

		private OnFrameReceivedBroadcastReceiver _frameReceiver;
		private IArchiveCommandsListener _listener;
		private bool _paused;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Here rather than with the view: a retained fragment is created once but gets its view
			// again after a configuration change.
			_listener = Context as IArchiveCommandsListener;
			if (_listener != null)
			{
				_listener.ArchiveDatePicked += OnArchiveDatePicked;
			}

			_frameReceiver = new OnFrameReceivedBroadcastReceiver();
			_frameReceiver.FrameReceived += OnFrameReceived;
			LocalBroadcastManager.GetInstance(Context)
				.RegisterReceiver(_frameReceiver, new IntentFilter(OnFrameReceivedBroadcastReceiver.FrameReceivedAction));
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fullscreen_archive_toolbar, container, false);
			AddButton(view, Resource.Id.button_archive_backward, ToolbarButtonType.ArchiveBackward, () =>
			{
				ShowPaused(false);
				_listener?.OnBackwardCommand();
			});
			AddButton(view, Resource.Id.button_archive_pause, ToolbarButtonType.ArchivePause, TogglePause);
			AddButton(view, Resource.Id.button_archive_forward, ToolbarButtonType.ArchiveForward, () =>
			{
				ShowPaused(false);
				_listener?.OnForwardCommand();
			});
			AddButton(view, Resource.Id.button_realtime, ToolbarButtonType.Realtime, () => _listener?.OnSwitchToRealtime());
			AddButton(view, Resource.Id.button_screenshot, ToolbarButtonType.Screenshot, () => _listener?.OnScreenshotCommand());
			SetToolbarButtonVisibility(ToolbarButtonType.Screenshot, Arguments?.GetBoolean(ScreenshotAvailableBundleKey, false) ?? false);
			ShowPaused(_paused);
			return view;
		}

		public override void OnDestroy()
		{
			if (_listener != null)
			{
				_listener.ArchiveDatePicked -= OnArchiveDatePicked;
			}

			if (_frameReceiver != null)
			{
				_frameReceiver.FrameReceived -= OnFrameReceived;
				LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_frameReceiver);
			}

			base.OnDestroy();
		}

		private void AddButton(View view, int buttonId, ToolbarButtonType type, Action onClick)
		{
			var button = view.FindViewById<AppCompatImageButton>(buttonId);
			button.Click += (sender, args) => onClick();
			ToolbarButtons[type] = button;
		}

		private void TogglePause()
		{
			if (_paused)
			{
				ShowPaused(false);
				_listener?.OnPlayCommand();
			}
			else
			{
				ShowPaused(true);
				_listener?.OnPauseCommand();
			}
		}

		/// <summary>
		/// The pause button turns into play while playback is paused.
		/// </summary>
		private void ShowPaused(bool paused)
		{
			_paused = paused;
			if (ToolbarButtons.TryGetValue(ToolbarButtonType.ArchivePause, out var button))
			{
				button.SetImageResource(paused ? Resource.Drawable.ic_archive_play : Resource.Drawable.ic_archive_pause);
			}
		}

		/// <summary>
		/// A newly picked date is played at once.
		/// </summary>
		private void OnArchiveDatePicked(DateTime date)
		{
			ShowPaused(false);
		}

		private void OnFrameReceived(object sender, DateTime timestamp)
		{
			(Context as IOnFrameReceivedListener)?.OnFrameReceived(timestamp);
		}
	}
}
