using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Brirarel.Controllers;
using Brirarel.Interfaces;
using Brirarel.Models;
using Brirarel.UIControls.Dialogs;
using Brirarel.Util;
using Brirarel.Views.ArchiveTimeline;
using Core.Helpers.ArchiveTimeline.ArchiveFragments;
using Core.Helpers.ArchiveTimeline.Model;
using Core.Helpers.ArchiveTimeline.Presenter;
using Core.Helpers.Network;
using Manager;

namespace Brirarel.Fragments
{
	/// <summary>
	/// Bottom bar of archive playback: backward, pause or play, forward, back to live video,
	/// screenshot and quality, handed to the activity as an IArchiveCommandsListener; the quality
	/// button opens the quality sheet, which tells the activity when it closes. While it is shown,
	/// the time of each frame the player receives goes on to the activity, which shows it and
	/// resumes from it.
	/// Above the buttons, the timeline of the camera's recorded fragments around the archive date; a
	/// time picked on it is asked of the activity.
	/// </summary>
	public class FullscreenArchiveToolbarFragment : ToolbarFragment
	{
		public static readonly string ServersStorageIdBundleKey = "com.brirarel.mobile.ArchiveServersStorageId";
		public static readonly string CameraIdBundleKey = "com.brirarel.mobile.ArchiveCameraId";
		public static readonly string ArchiveDateBundleKey = "com.brirarel.mobile.ArchiveDate";
		public static readonly string ScreenshotAvailableBundleKey = "com.brirarel.mobile.ArchiveScreenshotAvailable";

		/// <summary>
		/// Zoom limits of the timeline; it opens at the widest, one day around the archive date.
		/// </summary>
		private static readonly TimeSpan MinimumTimeScale = TimeSpan.FromMinutes(10);
		private static readonly TimeSpan MaximumTimeScale = TimeSpan.FromDays(1);

		private OnFrameReceivedBroadcastReceiver _frameReceiver;
		private IArchiveCommandsListener _listener;
		private bool _paused;
		private TimelinePresenter _timelinePresenter;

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
			AddButton(view, Resource.Id.button_quality, ToolbarButtonType.Quality,
				() => new StreamTypesDialogFragment().Show(Activity.SupportFragmentManager, StreamTypesDialogFragment.DialogTag));
			ShowPaused(_paused);
			var timelineContainer = view.FindViewById<TimelineViewContainer>(Resource.Id.timeline_view_container);
			timelineContainer.InitializeSubViews();
			_timelinePresenter = CreateTimelinePresenter(timelineContainer.TimelineView);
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

		/// <summary>
		/// The timeline over the fragments the camera's server reports, centred on the archive date.
		/// Without the server or camera of the arguments the timeline stays hidden.
		/// </summary>
		private TimelinePresenter CreateTimelinePresenter(TimelineView timelineView)
		{
			Guid.TryParse(Arguments?.GetString(ServersStorageIdBundleKey, string.Empty), out var serverId);
			Guid.TryParse(Arguments?.GetString(CameraIdBundleKey, string.Empty), out var cameraId);
			var server = (Context as FullscreenActivity)?.ServersStorage?.GetServer(serverId);
			var serverParams = server?.ServerConfig?.ActiveChannels
				.FirstOrDefault(c => c.CameraId == cameraId)?.GetServerConnectionParams();
			if (serverParams == null)
			{
				timelineView.ChangeVisibility(false);
				return null;
			}

			var archiveDate = DateTime.FromBinary(Arguments.GetLong(ArchiveDateBundleKey, DateTime.UtcNow.ToBinary()));
			var requestParameters = new ArchiveFragmentsRequestParameters
			{
				ServerUrl = serverParams.Url,
				Login = serverParams.User,
				Password = serverParams.Password,
				UserType = serverParams.GetUserType(),
				ChannelId = cameraId
			};
			var fetcher = new ArchiveFragmentsFetcher(requestParameters, new McHttpClient(AndroidApplicationManager.Log));
			var model = new TimelineModel(MinimumTimeScale.TotalMilliseconds, MaximumTimeScale.TotalMilliseconds,
				archiveDate - TimeSpan.FromTicks(MaximumTimeScale.Ticks / 2), archiveDate + TimeSpan.FromTicks(MaximumTimeScale.Ticks / 2));
			var presenter = new TimelinePresenter(timelineView, model, fetcher, AndroidApplicationManager.Log);
			presenter.NewArchiveTimeRequested += OnNewArchiveTimeRequested;
			presenter.SetPositionOnTimeline(archiveDate);
			// Centres the day on the archive date and loads its fragments from the server.
			presenter.ScrollTimelineToTime(archiveDate);
			return presenter;
		}

		private void OnNewArchiveTimeRequested(DateTime time)
		{
			ShowPaused(false);
			_listener?.OnNewArchiveTimeRequested(time);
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
			_timelinePresenter?.SetPositionOnTimeline(date);
			_timelinePresenter?.ScrollTimelineToTime(date);
		}

		private void OnFrameReceived(object sender, DateTime timestamp)
		{
			(Context as IOnFrameReceivedListener)?.OnFrameReceived(timestamp);
			// The timeline counts in UTC, as the server's fragments do.
			_timelinePresenter?.SetPositionOfPositionIndicator(timestamp.ToUniversalTime());
		}
	}
}
