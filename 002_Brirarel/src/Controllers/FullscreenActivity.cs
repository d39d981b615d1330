/*
 * Hosts a fullscreen video player for one camera of a server view, with paging between that view's
 * cameras and with realtime, archive and PTZ toolbars. OnCreate resolves services, reads the
 * launch intent and connects to the server if needed. It then builds a FullscreenPresenter and one
 * VideoPlayerView page per camera, and OnPostCreate asks SwitchVideoModeTo to install the toolbar
 * for the starting mode. Toolbar commands and menu items go to the presenter, which calls back
 * through the view interfaces and its VideoRequested event to start playback. A
 * VideoPlayerController, recreated on surface creation and on page changes, plays into the current
 * page's surface or hands MJPEG frames to ShowFrame for bitmap decoding. The shared state is the
 * pager position, the Surface property and the controller, whose handlers are detached before each
 * replacement.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using Core.Common.UserScenarios;
using Core.Helpers;
using Core.Helpers.AppEnvironment;
using Core.Helpers.ConnectionParameters;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.Network;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using Core.Helpers.VideoPlayer;
using Brirarel.AppEnvironment;
using Brirarel.Fragments;
using Brirarel.Interfaces;
using Brirarel.Models;
using Brirarel.Presenters;
using Brirarel.UIControls.Adapters;
using Brirarel.UIControls.Dialogs;
using Brirarel.Util;
using Brirarel.Util.Extensions;
using Brirarel.Util.H264;
using Brirarel.VideoPlayer;
using Brirarel.Views;
using Common.Helpers;
using DryIoc;
using Xamarin.Essentials;
using Size = System.Drawing.Size;
using Core.Helpers.NativeMultipictureCompatibility;
using System.Collections.Generic;
using System;
using Core.Helpers.SharedLogic;
using Android.Support.V4.Content;
using Android.Graphics;
using Android.Support.Design.Widget;
using System.IO;
using System.Linq;
using Android.Graphics.Drawables;
using static Manager.AndroidApplicationManager;
using Environment = System.Environment;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using GridView = Core.Helpers.Storage.GridView;

namespace Brirarel.Controllers
{
	[Activity(Theme = "@style/FullscreenTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class FullscreenActivity : StaticContextDependentActivity, IFullscreenView, IRealtimeCommandsListener, ICommonCommandsListener, IArchiveCommandsListener, IVideoDisplayTouchListener, IOnFrameReceivedListener, IMjpegDisplay, IDecodedVideoDisplay
	{
		/// <summary>
		/// Decode failures tolerated before OnFailedToDecodeVideo stops retrying and shows the
		/// no-connection placeholder. The count starts at 0 for each new controller, so the
		/// eleventh failure triggers the error.
		/// </summary>
		private const int MaxDecodingFailuresCount = 10;

		/// <summary>
		/// Maps archive speed menu item ids to speed values. OnOptionsItemSelected checks this
		/// table before its switch, so any id listed here is handled only as a speed choice.
		/// </summary>
		private readonly Dictionary<int, ArchiveSpeedValue> _archiveSpeedDict = new Dictionary<int, ArchiveSpeedValue>
		{
			{Resource.Id.option_archive_speed_min, ArchiveSpeedValue.SMin},
			{Resource.Id.option_archive_speed_0_25, ArchiveSpeedValue.S0_25},
			{Resource.Id.option_archive_speed_0_5, ArchiveSpeedValue.S0_6},
			{Resource.Id.option_archive_speed_1, ArchiveSpeedValue.S1},
			{Resource.Id.option_archive_speed_2, ArchiveSpeedValue.S2},
			{Resource.Id.option_archive_speed_3, ArchiveSpeedValue.S4},
			{Resource.Id.option_archive_speed_4, ArchiveSpeedValue.S8},
			{Resource.Id.option_archive_speed_5, ArchiveSpeedValue.S16}
		};

		private FullscreenViewPagerAdapter _adapter;
		private AppBarLayout _appBarLayout;
		private FrameLayout _bottomBarContainer;
		/// <summary>
		/// The MJPEG bitmap decode task. At most one runs at a time, and DecodeFrameAsync drops
		/// frames that arrive while it is still running.
		/// </summary>
		private FullscreenDecodeBitmapAsyncTask _decodeTask;
		/// <summary>
		/// Set when OnCreate stops early with a critical error dialog. Lifecycle, menu and back
		/// handlers check it before touching views or the presenter.
		/// </summary>
		private bool _errorOccured;
		/// <summary>
		/// Rebuilt from server capabilities and channel flags in SwitchVideoModeTo and
		/// OnVideoRequested. OnCreateOptionsMenu reads it to decide whether the sound item is
		/// visible.
		/// </summary>
		private FeatureAvailabilityProvider _featureAvailability;
		/// <summary>
		/// Last frame size reported through SetSize. GetSnapshotOfH264ViewAsync passes it as the
		/// requested screenshot size.
		/// </summary>
		private int _frameHeight;
		private int _frameWidth;
		/// <summary>
		/// Non-null only while the realtime toolbar is installed. OnPageSelected tells it about the
		/// newly selected camera.
		/// </summary>
		private IOnSwitchChannelListener _onSwitchChannelListener;
		private DisablablePager _pager;
		/// <summary>
		/// One page per camera of the view, indexed by pager position, which is the same index the
		/// presenter uses for camera positions.
		/// </summary>
		private List<VideoPlayerView> _pages;
		/// <summary>
		/// Replaced rather than reused on each restart or page switch. Its three event handlers
		/// must be detached from the old instance first.
		/// </summary>
		private VideoPlayerController _playerController;
		private FullscreenPresenter _presenter;
		/// <summary>
		/// Index of the page whose surface events are currently subscribed. OnPageSelected uses it
		/// to unsubscribe the old page before moving the subscriptions to the new one.
		/// </summary>
		private int _previousPage;
		private AppCompatTextView _timeLabel;
		private AppCompatTextView _channelInfoLabel;
		private Android.Support.V7.Widget.Toolbar _toolbar;
		private ToolbarFragment _toolbarFragment;
		/// <summary>
		/// Whether the action bar and bottom bar are currently shown. Only ToggleToolbarVisibility
		/// flips it.
		/// </summary>
		private bool _toolbarIsVisible = true;
		/// <summary>
		/// Created lazily by SetPreventSleep and kept for the activity's lifetime, so acquire and
		/// release always act on the same lock.
		/// </summary>
		private PowerManager.WakeLock _wakeLock;
		private AppSettingsManager _appSettingsManager;
		private VideoSettings _videoSettings;
		private AppSettings _settings;

		/// <summary>
		/// Raised with the UTC value after the user picks a date and time, once the presenter has
		/// already been told about it.
		/// </summary>
		public event Action<DateTime> ArchiveDatePicked;

		/// <summary>
		/// Intent extra keys read by OnCreate. The mere presence of the archive timestamp extra
		/// makes the activity start in archive mode.
		/// </summary>
		public static readonly string ServerIdBundleKey = "com.brirarel.mobile.ServerId";
		public static readonly string SenderIdBundleKey = "com.brirarel.mobile.SenderId";
		public static readonly string ViewIdBundleKey = "com.brirarel.mobile.ViewId";
		public static readonly string CameraIdBundleKey = "com.brirarel.mobile.CameraId";
		public static readonly string ArchiveTimestampBundleKey = "com.brirarel.mobile.ArchiveTimestamp";
		/// <summary>
		/// Decode failures counted since the current controller was created. It is reset in
		/// OnPageSelected and RestartPlayer, not on successful frames.
		/// </summary>
		private int _decodingFailuresCount;

		/// <summary>
		/// These three services are filled by InitializeDependenciesServices, either from the app
		/// container or with locally built instances.
		/// </summary>
		public IServersStorage ServersStorage { get; private set; }

		public IEnvironmentService EnvironmentService { get; private set; }

		public IConnectionServerManager ConnectionServerManager { get; private set; }

		/// <summary>
		/// Reads through _presenter, which stays null when OnCreate stopped with an error.
		/// </summary>
		public StreamType CurrentStreamType => _presenter.CurrentStreamType;

		/// <summary>
		/// Copied from the controller when it reports FrameSizeIsNotCorrect, so the displayed limit
		/// matches what the decoder rejected.
		/// </summary>
		public Size MaxDecodedSize { get; private set; }

		public VideoModeTypes CurrentMode => _presenter.CurrentMode;

		/// <summary>
		/// Each toolbar command handler wraps the presenter call in try/catch, so a failure is only
		/// logged and does not propagate into the UI event.
		/// </summary>
		public void OnForwardCommand()
		{
			try
			{
				_presenter.OnForwardCommand();
			}
			catch (Exception ex)
			{
				Log.LogError(ex, "CB373616-4F5D-4BEF-9E8A-49CAB9B3C394", "Ошибка при проигрывании архива вперед");
			}
		}

		public void OnBackwardCommand()
		{
			try
			{
				_presenter.OnBackwardCommand();
			}
			catch (Exception ex)
			{
				Log.LogError(ex, "CB373616-4F5D-4BEF-9E8A-49CAB9B3C394", "Ошибка при проигрывании архива назад назад");
			}
		}

		/// <summary>
		/// The presenter is told first, then the controller is stopped. Playback resumes only
		/// through OnPlayCommand, which asks the presenter for fresh connection parameters.
		/// </summary>
		public void OnPauseCommand()
		{
			try
			{
				_presenter.OnPauseCommand();
				_playerController.Stop();
			}
			catch (Exception ex)
			{
				Log.LogError(ex, "CB373616-4F5D-4BEF-9E8A-49CAB9B3C394", "Ошибка при нажатии на кнопку паузы");
			}
		}

		public void OnPlayCommand()
		{
			try
			{
				PlayVideo();
			}
			catch (Exception ex)
			{
				Log.LogError(ex, "95491B3B-7430-41E0-B0ED-BD38E213FB2E", "Ошибка при установке блокировки спящего режима");
			}
		}

		/// <summary>
		/// The analytics event follows the presenter call in the same try block, so it is reported
		/// only if the mode switch did not throw.
		/// </summary>
		public void OnSwitchToRealtime()
		{
			try
			{
				_presenter.OnSwitchMode(VideoModeTypes.RealtimeVideo);
				YandexMetricaReporter.ReportEvent("Перешел в реалтайм");
			}
			catch (Exception ex)
			{
				Log.LogError(ex, "532BC067-A46A-499E-B54A-038DFF59688F", "Ошибка при переключении на режим реального времени");
			}
		}

		public void OnNewArchiveTimeRequested(DateTime dateTime)
		{
			try
			{
				_presenter.OnArchiveDateChanged(dateTime);
			}
			catch (Exception ex)
			{
				Log.LogError(ex, "7F274F57-3F98-4F0C-87DF-3B9ADC574D40", "Ошибка при установке даты в архиве");
			}
		}

		/// <summary>
		/// The screenshot button is disabled for the whole capture so another tap cannot start an
		/// overlapping one. The finally block re-enables it even when capture or saving fails.
		/// </summary>
		public async void OnScreenshotCommand()
		{
			try
			{
				_toolbarFragment.SetToolbarButtonAvailability(ToolbarButtonType.Screenshot, false);
				Bitmap screenshot;
				var videoPlayerView = GetCurrentVideoPlayerView();
				// If the surface display is visible, the snapshot is requested through
				// GetSnapshotOfH264ViewAsync, which yields null on failure or in PTZ mode.
				// Otherwise it is copied from the MJPEG view.
				if (videoPlayerView.H264Display.Visibility == ViewStates.Visible)
				{
					screenshot = await GetSnapshotOfH264ViewAsync();
				}
				else
				{
					screenshot = videoPlayerView.GetSnapshotOfMjpegView();
				}
				var cameraName = _presenter.CurrentCamera.Name;
				var bitmapSaver = new BitmapSaver();
				await bitmapSaver.SaveBitmapToStorageAsync(this, screenshot, cameraName);
				YandexMetricaReporter.ReportEvent("Сделал скриншот потока");
			}
			catch (Exception ex)
			{
				Log.LogError(ex, "810C48C9-4D30-4A88-8BB9-A0ABFA581AEF", "Error while trying to capture screenshot");
			}
			finally
			{
				_toolbarFragment.SetToolbarButtonAvailability(ToolbarButtonType.Screenshot, true);
			}
		}

		public void OnToggleSoundCommand(bool isEnabled)
		{
			try
			{
				// Toggles between mute and full volume based on the current volume: any value
				// above 0 becomes 0.0, and 0 becomes 1.0.
				var volume = AudioPlayerKeeper.Volume > 0 ? 0.0f : 1.0f;
				AudioPlayerKeeper.Volume = volume;
			}
			catch (Exception ex)
			{
				Log.LogError(ex, "AD79C4E9-B5A1-4F28-AF7B-BF7FBEC4CA5C", "Ошибка при показе включении/отключении звука");
			}
		}

		/// <summary>
		/// Builds the bottom toolbar fragment for the given mode and swaps it in. Zoom is
		/// re-enabled first. The method then returns without changes when there is no current
		/// camera or when the mode is none of the three handled here.
		/// </summary>
		public void SwitchVideoModeTo(VideoModeTypes mode)
		{
			SetZoomAvailablility(true);
			var channel = _presenter.CurrentCamera;
			if (channel == null)
			{
				return;
			}
			var server = _presenter.CurrentServer;
			var screenshotAvailable = _presenter.CurrentVideoParams.ScreenshotAvailable();
			var scenariosAvailable = server.ServerConfig.EnabledFeatures.CanRunUserScenarios && channel.UserScenarios.Any();
			ToolbarFragment toolbarFragment = null;
			// Combines server-wide capabilities with the channel's own flags. OnVideoRequested
			// repeats the same construction after each playback request.
			_featureAvailability = new FeatureAvailabilityProvider(
				server.ServerConfig.EnabledFeatures.CanPtz, channel.IsPtzEnabled,
				server.ServerConfig.EnabledFeatures.CanReceiveSound, channel.IsSoundEnabled,
				screenshotAvailable, channel.AllowedRealtime,
				channel.IsArchiveEnabled, scenariosAvailable);
			// A copy of the label's layout params. Archive and realtime each add a Below rule,
			// placing the info label under the time label or under the toolbar. PTZ hides the
			// label and leaves its layout unchanged.
			var channelInfoLabelLayoutParams = new RelativeLayout.LayoutParams(_channelInfoLabel.LayoutParameters);
			switch (mode)
			{
				case VideoModeTypes.Archive:
					toolbarFragment = new FullscreenArchiveToolbarFragment {Arguments = new Bundle()};
					var canShowScreenshotButton = _featureAvailability.IsScreenshotAvailableForVideoMode(VideoModeTypes.Archive);
					toolbarFragment.Arguments.PutString(FullscreenArchiveToolbarFragment.ServersStorageIdBundleKey,
						_presenter.CurrentServer.ServersStorageId.ToString());
					toolbarFragment.Arguments.PutString(FullscreenArchiveToolbarFragment.CameraIdBundleKey,
						_presenter.CurrentCamera.CameraId.ToString());
					// The archive toolbar starts five minutes before now in UTC, passed as the
					// DateTime.ToBinary long.
					toolbarFragment.Arguments.PutLong(FullscreenArchiveToolbarFragment.ArchiveDateBundleKey,
						DateTime.UtcNow.AddMinutes(-5).ToBinary());
					toolbarFragment.Arguments.PutBoolean(FullscreenArchiveToolbarFragment.ScreenshotAvailableBundleKey,
						canShowScreenshotButton);
					// Only the realtime toolbar receives channel-switch notifications. The other
					// modes clear the listener so OnPageSelected skips it.
					_onSwitchChannelListener = null;
					_timeLabel.Visibility = ViewStates.Visible;
					_channelInfoLabel.Visibility = _videoSettings.IsDisplayMediaInfoActive
						? ViewStates.Visible
						: ViewStates.Invisible;
					channelInfoLabelLayoutParams.AddRule(LayoutRules.Below, Resource.Id.time_tv);
					_channelInfoLabel.LayoutParameters = channelInfoLabelLayoutParams;
					break;
				
				case VideoModeTypes.Ptz:
					toolbarFragment = new FullscreenPtzToolbarFragment
					{
						ChannelConnectionParams = _presenter.GetConnectionParamsForCurrentCamera()
					};
					_onSwitchChannelListener = null;
					_timeLabel.Visibility = ViewStates.Invisible;
					_channelInfoLabel.Visibility = ViewStates.Invisible;
					break;

				case VideoModeTypes.RealtimeVideo:

					Bundle realtimeToolbarArgsBundle = new Bundle();
					var isPtzAvailable = _featureAvailability.IsPtzAvailable();
					var canShowScreenshotBtn = _featureAvailability.IsScreenshotAvailableForVideoMode(VideoModeTypes.RealtimeVideo);
					var canShowScenariosButton = _featureAvailability.AreScenariosAllowed(VideoModeTypes.RealtimeVideo);
					realtimeToolbarArgsBundle.PutBoolean(FullscreenRealtimeToolbarFragment.PtzOnBundleKey, isPtzAvailable);
					realtimeToolbarArgsBundle.PutBoolean(FullscreenRealtimeToolbarFragment.ArchiveAvailable, channel.IsArchiveEnabled);
					realtimeToolbarArgsBundle.PutBoolean(FullscreenRealtimeToolbarFragment.ScreenshotAvailable, canShowScreenshotBtn);
					realtimeToolbarArgsBundle.PutBoolean(FullscreenRealtimeToolbarFragment.UserScenariosAvailableBundleKey,
						canShowScenariosButton);
					realtimeToolbarArgsBundle.PutBoolean(FullscreenRealtimeToolbarFragment.QualityAvailableBundleKey, channel.AllowedRealtime);
					_timeLabel.Visibility = ViewStates.Invisible;
					_channelInfoLabel.Visibility = _videoSettings.IsDisplayMediaInfoActive
						? ViewStates.Visible
						: ViewStates.Invisible;
					channelInfoLabelLayoutParams.AddRule(LayoutRules.Below, Resource.Id.toolbar_container);
					_channelInfoLabel.LayoutParameters = channelInfoLabelLayoutParams;
					toolbarFragment = new FullscreenRealtimeToolbarFragment
					{
						Arguments = realtimeToolbarArgsBundle
					};
					// The cast needs FullscreenRealtimeToolbarFragment to implement
					// IOnSwitchChannelListener; if it does not, the cast throws
					// InvalidCastException.
					_onSwitchChannelListener = (IOnSwitchChannelListener)toolbarFragment;
					break;
			}

			if (toolbarFragment == null)
			{
				return;
			}

			// Replace drops the previous toolbar from the bottom container. The menu is then
			// rebuilt so it switches between the archive and realtime menus to match the new mode.
			_toolbarFragment = toolbarFragment;
			SupportFragmentManager.BeginTransaction()
				.Replace(Resource.Id.bottom_bar_container, toolbarFragment)
				.Commit();
			SupportInvalidateOptionsMenu();
		}

		/// <summary>
		/// The dialog cannot be cancelled, so OK is the only way out. For critical errors OK also
		/// finishes the activity, which is how OnCreate's failure paths leave.
		/// </summary>
		public void ShowErrorDialog(string errorDescription, bool critical)
		{
			var dialog = McErrorDialog.NewInstance(errorDescription);
			dialog.Show(SupportFragmentManager, "insignificant_tag");
			dialog.OkButtonClicked += (sender, args) =>
			{
				if (critical)
					Finish();
			};
			dialog.Cancelable = false;
		}

		public void ClearChannelInfo()
		{
			// Posted to the main thread, so it can be called from any thread. The null check
			// covers calls made before InitializeViews has found the label.
			MainThread.InvokeOnMainThreadAsync(() =>
			{
				if (_channelInfoLabel != null)
				{
					_channelInfoLabel.Text = string.Empty;
				}
			});
		}

		public void SetChannelInfo(FrameMetaInfoEventArgs args)
		{
			MainThread.InvokeOnMainThreadAsync(() =>
			{
				if (_channelInfoLabel != null)
				{
					// An Unknown format leaves the previous text in place. Otherwise the label
					// shows format and size, for example "H264 1920x1080".
					if (args.FrameVideoStreamFormat != VideoStreamFormat.Unknown)
					{
						var text = $"{args.FrameVideoStreamFormat} {args.FrameResolution.Width}x{args.FrameResolution.Height}";
						_channelInfoLabel.Text = text;
					}
				}
			});
		}

		/// <summary>
		/// Not marshalled to the UI thread, unlike the info setters, so callers must already be on
		/// it.
		/// </summary>
		public void SetTimeInfo(string timeValue)
		{
			_timeLabel.Text = timeValue;
		}

		/// <summary>
		/// These sizes are the target dimensions given to each MJPEG decode task and are read from
		/// the current page.
		/// </summary>
		public int DisplayWidth => GetCurrentVideoPlayerView().MjpegDisplay.Width;

		public int DisplayHeight => GetCurrentVideoPlayerView().MjpegDisplay.Height;
        public void OnSingleTap(Point tapPosition, Size videoDisplaySize)
        {
            // When the current toolbar fragment implements IVideoDisplayTouchListener, the tap
            // goes only to it. Otherwise the tap shows or hides the bars.
            var toolbar = _toolbarFragment as IVideoDisplayTouchListener;
            if (toolbar == null)
            {
                ToggleToolbarVisibility();
                return;
            }

            toolbar.OnSingleTap(tapPosition, videoDisplaySize);
        }

        public CustomSize GetScreenSize()
        {
            var width = Resources.DisplayMetrics.WidthPixels;
            var height = Resources.DisplayMetrics.HeightPixels;
            return new CustomSize(width, height);
        }

        /// <summary>
        /// Decoding is started on the UI thread because AsyncTask.Execute must be called from
        /// there.
        /// </summary>
        public void ShowFrame(RawFrame frame)
        {
            RunOnUiThread(() => { DecodeFrameAsync(frame); });
        }

        public void SetSize(int frameWidth, int frameHeight)
        {
            // Stores the frame size for later screenshots, passes it to the current page and then
            // recalculates the zoom bounds for it.
            RunOnUiThread(() =>
            {
	            _frameHeight = frameHeight;
	            _frameWidth = frameWidth;
                GetCurrentVideoPlayerView().H264FrameSize = new Size (frameWidth, frameHeight);
                ResizeVideoDisplay();
            });
        }

        /// <summary>
        /// The surface the controller renders into. It is updated by the page's surface-changed
        /// event, by RestartPlayer, and before playback starts in OnPageSelected and
        /// OnVideoRequested.
        /// </summary>
        public Surface Surface { get; private set; }

        public void SetZoomAvailablility(bool isAvailable)
        {
	        GetCurrentVideoPlayerView().SetZoomAvailability(isAvailable);
        }

        public void OnFrameReceived(DateTime timeStamp)
        {
            _presenter.OnFrameReceived(timeStamp);
        }

        public void OnShowPtzJoystickCommand()
        {
            try
            {
                _presenter.OnSwitchMode(VideoModeTypes.Ptz);
                YandexMetricaReporter.ReportEvent("Включил PTZ");
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "810C48C9-4D30-4A88-8BB9-A0ABFA581AEF", "Ошибка при показе ptz-джойстика");
            }
        }

        public void OnSwitchToArchive()
        {
            try
            {
                _presenter.OnSwitchMode(VideoModeTypes.Archive);
                YandexMetricaReporter.ReportEvent("Перешел в архив");
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "B84E4E02-27C8-4629-A1F8-996F2483C612", "Ошибка при переходе в архив");
            }
        }

        /// <summary>
        /// The activity declares ScreenSize and Orientation config changes, so rotation arrives
        /// here instead of recreating it. Styling, menu, zoom bounds and the PTZ joystick size are
        /// then reapplied.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                InitializeLandscapeOrientation();
            }
            else
            {
                InitializePortraitOrientation();
            }

            InvalidateOptionsMenu();
            ResizeVideoDisplay();
            (_toolbarFragment as FullscreenPtzToolbarFragment)?.ResizeJoystickAndSlider();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // After a startup error nothing is inflated, since the presenter and feature provider
            // were never built.
            if (_errorOccured)
                return base.OnCreateOptionsMenu(menu);
            var resourceId = _presenter.CurrentMode == VideoModeTypes.Archive
	            ? Resource.Menu.fullscreen_archive_menu
	            : Resource.Menu.fullscreen_realtime_menu;
            MenuInflater.Inflate(resourceId, menu);
            // Without a current camera the menu is left with its resource titles, because the item
            // setup below needs the feature provider.
            if (_presenter.CurrentCamera == null)
            {
                return base.OnCreateOptionsMenu(menu);
            }

            for (var i = 0; i < menu.Size(); i++)
            {
                var item = menu.GetItem(i);
                switch (item.ItemId)
                {
                    case Resource.Id.option_choose_archive_date:
                        item.SetTitle(LocalizationResource.ChooseDate);
                        break;

                    // Visible only when the feature provider allows sound for the current mode.
                    // Its checked state mirrors whether the volume is above 0.
                    case Resource.Id.option_toggle_sound:
                        item.SetVisible(_featureAvailability.IsSoundAvailableForVideoMode(_presenter.CurrentMode));
                        item.SetTitle(LocalizationResource.Sound);
                        item.SetCheckable(true);
                        item.SetChecked(AudioPlayerKeeper.Volume > 0);
                        break;
                    
                    case Resource.Id.option_speed_fixed:
                        item.SetTitle(LocalizationResource.SelectionSpeed);
                        break;

                }
            }
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var id = item.ItemId;
            // Speed ids are matched before the switch, so a speed choice goes straight to the
            // presenter.
            if (_archiveSpeedDict.ContainsKey(id))
            {
                _presenter.OnArchiveSpeedChanged(_archiveSpeedDict[id]);
                return base.OnOptionsItemSelected(item);
            }

            switch (id)
            {
                case Android.Resource.Id.Home:
                    // Up in PTZ mode returns to realtime instead of leaving. In the other modes it
                    // makes sure the main activity exists and then finishes.
                    if(_presenter.CurrentMode == VideoModeTypes.Ptz)
                    {
                        _presenter.OnSwitchMode(VideoModeTypes.RealtimeVideo);
                    }
                    else
                    {
                        RunMainActivityIfNeed();
                        Finish();
                    }
                    break;

                case (Resource.Id.option_choose_archive_date):
                    ShowDatePickerDialog();
                    break;

                case (Resource.Id.option_toggle_sound):
                    // The item is flipped first so the reported flag is the new state.
                    // OnToggleSoundCommand works out the new volume on its own.
                    item.SetChecked(!item.IsChecked);
                    OnToggleSoundCommand(item.IsChecked);
                    var parameters = new Dictionary<string, string>
                    {
                        { "isSoundOn", item.IsChecked.ToString()}
                    };
                    YandexMetricaReporter.ReportEvent("Переключил звук", parameters);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
	        // Back after a startup error skips the presenter, since none exists. Otherwise it
	        // mirrors Up: PTZ returns to realtime, and other modes leave.
	        if (_errorOccured)
	        {
		        base.OnBackPressed();
		        return;
	        }
	        if (_presenter.CurrentMode == VideoModeTypes.Ptz)
	        {
		        _presenter.OnSwitchMode(VideoModeTypes.RealtimeVideo);
	        }
	        else
	        {
				RunMainActivityIfNeed();
				base.OnBackPressed();
			}
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwarded so that permission requests made through Xamarin.Essentials receive their
            // results.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When the activity manager reports any app task, only the window background is set to
            // black. Otherwise the unhandled-exception logger is attached. OnDestroy detaches it
            // in both cases, and removing a handler that was never added does nothing.
            if (((ActivityManager) GetSystemService(ActivityService)).AppTasks.ToList().Count > 0)
            {
                Window?.SetBackgroundDrawable(new ColorDrawable(Color.Black));
            }
            else
            {
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledExceptionReceived;
            }

	        // The services must exist before GetServer and the connection check below use them.
	        InitializeDependenciesServices();
			_appSettingsManager = new AppSettingsManager();
			_settings = _appSettingsManager.GetSettings();
	        _videoSettings = _appSettingsManager.GetVideoSettings();

			// The language from settings is applied only when no culture has been chosen yet.
			if (LocalizationManager.Instance.CurrentCulture == null)
	        {
		        LocalizationManager.Instance.SetLanguage(_settings.Language);
	        }

			var serverId = Intent.GetStringExtra(ServerIdBundleKey);
			var senderId = Intent.GetStringExtra(SenderIdBundleKey);
			var cameraIdString = Intent.GetStringExtra(CameraIdBundleKey);
			var viewIdString = Intent.GetStringExtra(ViewIdBundleKey);
			// A failed parse leaves Guid.Empty. An empty sender id makes GetServer look the server
			// up by serverId instead.
			System.Guid.TryParse(cameraIdString, out var cameraId);
			System.Guid.TryParse(viewIdString, out var viewId);
			System.Guid.TryParse(serverId, out var serverIdParsed);
			System.Guid.TryParse(senderId, out var senderIdParsed);

			var mode = VideoModeTypes.RealtimeVideo;
			var archiveTimestamp = DateTime.UtcNow.AddMinutes(-5);
			// The default for GetLongExtra is five minutes ago, and the result is normalised to
			// UTC: a local-kind binary is converted, while a UTC-kind value stays the same.
			if (Intent.HasExtra(ArchiveTimestampBundleKey))
			{
				mode = VideoModeTypes.Archive;
				var timestamp = Intent.GetLongExtra(ArchiveTimestampBundleKey, archiveTimestamp.ToBinary());
				archiveTimestamp = DateTime.FromBinary(timestamp).ToUniversalTime();
			}

			var server = GetServer(serverIdParsed, senderIdParsed);

			// _errorOccured makes OnPause and OnResume skip player work, and the options menu and
			// back skip the presenter, since views and the presenter are never built on this path.
			// _presenter stays null, so OnPostCreate returns early.
			if (server == null)
			{
				ShowErrorDialog(LocalizationResource.ServerNotFound, true);
				_errorOccured = true;
				return;
			}
			
			// An existing connection is reused when the manager's current server has the same
			// storage id. Otherwise the activity connects synchronously.
			var connectedToServer =
				ConnectionServerManager.CurrentServer?.ServersStorageId == server.ServersStorageId;

			if (!connectedToServer)
			{
				connectedToServer = TryConnectToServer(server);
			}

			if (!connectedToServer)
			{
				ShowErrorDialog(LocalizationResource.ConnectionServerErrorShot, true);
				_errorOccured = true;
				return;
			}

			// If the view is missing or does not hold the camera, a temporary view with only that
			// camera at slot 0 is built. If the camera is not an active channel either, the view
			// stays empty and the position check below fails.
			var gridView = server.Views.ToList().FirstOrDefault(v => v.ViewId == viewId);
			if (gridView == null || !gridView.Cameras.ContainsValue(cameraId))
			{
				var channel = server.ServerConfig.ActiveChannels.FirstOrDefault(cam => cam.CameraId == cameraId);
				gridView = new GridView("fake_view_with_current_camera")
				{
					ViewId = System.Guid.NewGuid(),
					GridType = (GridType) int.MaxValue
				};
				if (channel != null)
				{
					gridView.Cameras.Add(0, channel.CameraId);
				}
			}

			// The position is the camera's index among the view's cameras ordered by slot key. For
			// example, with slots {2:A, 0:B, 5:C} the order is B, A, C, so camera C is position 2,
			// which also becomes the starting pager page.
			var cameraPosition = Xamarin.Forms.Internals.EnumerableExtensions.IndexOf(
				gridView.Cameras.OrderBy(x => x.Key), kvp => kvp.Value == cameraId);
			if (cameraPosition < 0)
			{
				ShowErrorDialog(LocalizationResource.CameraNotFound, true);
				_errorOccured = true;
				return;
			}

			_presenter = CreatePresenter(server, gridView, cameraPosition, mode, archiveTimestamp, _appSettingsManager);
			// Each VideoRequested from the presenter restarts playback on the current page through
			// OnVideoRequested.
			_presenter.VideoRequested += (sender, args) => OnVideoRequested(args);

			_previousPage = cameraPosition;
			_pages = new List<VideoPlayerView>();
			// One page per camera, in the same order used for positions.
			var videoDisplayViewsCount = gridView?.Cameras.Count ?? 1;
			for (var i = 0; i < videoDisplayViewsCount; i++)
			{
				var playerView = new VideoPlayerView(this, _videoSettings.VideoProportions, this);
				playerView.ScaleChanged += OnScaleChanged;
				playerView.OnTap += OnPageTapped;
				// Only the starting page is subscribed to surface events; OnPageSelected later
				// moves these subscriptions to the selected page.
				if (gridView == null || cameraPosition == i)
				{
					playerView.H264Display.SurfaceChangedEvent += ReassignSurface;
					// Creation of the surface starts playback through RestartPlayer, while a
					// surface change only updates the Surface property.
					playerView.H264Display.SurfaceCreatedEvent += RestartPlayer;
				}

				_pages.Add(playerView);
			}

			var currentPage = gridView == null ? 0 : cameraPosition;
			InitializeViews(currentPage);
			var curChannel = _presenter.CurrentCamera;
			// Title shows the camera name, or the localized error text when the presenter has no
			// current camera.
			Title = curChannel != null ? curChannel.Name : LocalizationResource.Error;
		}

        private void InitializeDependenciesServices()
        {
            // Without an app container, local service instances are built, including a placeholder
            // push service. Otherwise the shared instances are resolved.
            if (Core.Helpers.App.AppContainer == null)
            {
                ServersStorage = new ServersStorage(Log);
	            var environmentService = new AndroidEnvironmentService(Log);
				environmentService.Initialize();
				EnvironmentService = environmentService;
                ConnectionServerManager = new ConnectionServerManager(EnvironmentService, new Core.Helpers.PushNotification.DummyPushNotificationService(), Log, new McHttpClient(Log));
            }
            else
            {
                EnvironmentService = Core.Helpers.App.AppContainer.Resolve<IEnvironmentService>();
                ServersStorage = Core.Helpers.App.AppContainer.Resolve<IServersStorage>();
                ConnectionServerManager = Core.Helpers.App.AppContainer.Resolve<IConnectionServerManager>();
            }
        }

        public IServer GetServer(Guid serverId, Guid senderId)
        {
            IServer server;
            // A non-empty sender id takes precedence and is looked up through GetServerByServerId.
            // Otherwise the storage lookup uses serverId.
            if (senderId != System.Guid.Empty)
            {
                server = ServersStorage.GetServerByServerId(senderId, true);
            }
            else
            {
                server = ServersStorage.GetServer(serverId);
            }

            return server;
        }

        private bool TryConnectToServer(IServer server)
        {
	        // Blocks the calling thread until Connect completes. Running it in Task.Run keeps the
	        // wait off the connect task's own context. Any exception, including one wrapped by
	        // Wait, is logged and yields false.
	        try
	        {
		        Task.Run(
			        () => { server.Connect(ConnectionServerManager, System.Threading.CancellationToken.None).Wait(); }).Wait();
				return true;
	        }
	        catch (Exception ex)
	        {
		        Log.LogError(ex, "278b7ea1-9143-44bd-8c28-6de056289532", "Couldn't connect to server in fullscreen mode");
				return false;
	        }
        }

        public async Task ShowUserScenariosAsync()
        {
	        var currentServer = _presenter.CurrentServer;
	        var currentCamera = _presenter.CurrentCamera;
	        if (currentServer == null || currentCamera == null)
	        {
		        return;
	        }

	        var serverParams = new ServerConnectionParams(
		        currentServer.IpAddress,
		        currentServer.User,
		        currentServer.Password,
		        currentServer.IsActiveDirectoryUser);

	        // A single scenario runs at once. Any other count, including zero, opens the selection
	        // dialog.
	        var scenariosCount = currentCamera.UserScenarios.Count();
	        if (scenariosCount == 1)
	        {
		        var scenario = currentCamera.UserScenarios.ElementAt(0);
		        var activator = new UserScenarioActivator(this, serverParams);
		        await activator.ActivateUserScenarioAsync(scenario, currentCamera.CameraId);
		        return;
	        }

			var dialog = UserScenariosDialogFragment.NewInstance(currentServer.ServersStorageId, currentCamera.CameraId);
			dialog.Show(SupportFragmentManager, "Custom Scenario Dialog");
        }

		public void OnStreamTypeChanged()
        {
			// Ignored when the presenter was never created.
			_presenter?.OnStreamTypeChanged();
        }

		protected override void OnPause()
        {
            base.OnPause();
            if (_errorOccured)
                return;
            // Releases the wake lock and stops playback. The surface display is set to Gone, and
            // OnResume brings it back through SetVideoDisplayVisibility.
            SetPreventSleep(false);
            _playerController?.Stop();
            GetCurrentVideoPlayerView().H264Display.Visibility = ViewStates.Gone;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_errorOccured)
                return;
            // Reapplies orientation styling and the keep-awake setting each time the activity
            // returns to the foreground.
            if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                InitializeLandscapeOrientation();
            }
            else
            {
                InitializePortraitOrientation();
            }

            var keepScreen = _settings.WakeLock;
            SetPreventSleep(keepScreen);

            GetCurrentVideoPlayerView().SetVideoDisplayVisibility(_presenter.CurrentVideoParams.VideoFormat);
            // For H264 and HEVC, restarting is left to the display's surface-created event. MJPEG
            // has no such event, so RestartPlayer is called directly.
            if (_presenter.CurrentVideoParams.VideoFormat == VideoStreamFormat.Mjpeg)
            {
                RestartPlayer();
            }
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Returns when OnCreate stopped early, since the presenter is then null.
            if (_presenter == null)
                return;

            // The toolbar is installed here, after OnCreate has built the views it relies on.
            SwitchVideoModeTo(_presenter.CurrentMode);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The controller may still be null if no surface was ever created, hence the null
            // check.
            _playerController?.Stop();
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledExceptionReceived;
        }

        private void SendFrameReceivedBroadcast(DateTime timestamp)
        {
            // The frame timestamp is sent as a DateTime binary long through LocalBroadcastManager,
            // so only receivers inside this app get it.
            var intent = new Intent(OnFrameReceivedBroadcastReceiver.FrameReceivedAction);
            intent.PutExtra(OnFrameReceivedBroadcastReceiver.FrameTimestampExtra, timestamp.ToBinary());
            LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
        }

        private void ToggleToolbarVisibility()
        {
            int translatingOffset;
            // Hiding slides the bottom container down by its own height over 250 ms; showing moves
            // it back to 0. The action bar hides and shows alongside it.
            if (_toolbarIsVisible)
            {
                translatingOffset = _bottomBarContainer.Height;
                SupportActionBar.Hide();
            }
            else
            {
                translatingOffset = 0;
                SupportActionBar.Show();
            }

            _bottomBarContainer.Animate().TranslationY(translatingOffset).SetDuration(250).Start();
            _toolbarIsVisible = !_toolbarIsVisible;
        }

        private void ShowDatePickerDialog()
        {
            try
            {
                var calendar = DateTime.Now;
                // DatePickerDialog months are zero-based, so March (3) opens as 2 and is turned
                // back into 3 when the time is chosen.
                var month = calendar.Month - 1;
                var dateSetListener =
                    new EventHandler<DatePickerDialog.DateSetEventArgs>((datePicker, dateEventArgs) =>
                    {
                        // Stops when the sender is not a shown picker: a failed cast gives null,
                        // and null defaults to true.
                        if (!(datePicker as Android.Widget.DatePicker)?.IsShown ?? true)
                        {
                            return;
                        }

                        var timeSetListener =
                            new EventHandler<TimePickerDialog.TimeSetEventArgs>((timePicker, timeEventArgs) =>
                            {
                                 if (!(timePicker as Android.Widget.TimePicker)?.IsShown ?? true)
                                {
                                    return;
                                }

                                 var monthOfYear = (dateEventArgs.Month + 1);
                                 // The picked date and time are read as local time with zero
                                 // seconds and converted to UTC before going to the presenter and
                                 // the event.
                                 var selectedDate = new DateTime(dateEventArgs.Year, monthOfYear,
                                     dateEventArgs.DayOfMonth, timeEventArgs.HourOfDay, timeEventArgs.Minute, 0, DateTimeKind.Local)
                                     .ToUniversalTime();
                                _presenter.OnArchiveDateChanged(selectedDate);
                                ArchiveDatePicked?.Invoke(selectedDate);
                            });
                        var timeDialog = new TimePickerDialog(this, timeSetListener, calendar.Hour,
                            calendar.Minute, true);
                        timeDialog.Show();
                    });
                var dialog = new DatePickerDialog(this, dateSetListener, calendar.Year, month, calendar.Day);
                dialog.Show();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "09927CE7-CBCF-4273-9E43-DE99FAD2516F", "Ошибка при выборе архивной даты");
            }
        }

        private void InitializeLandscapeOrientation()
        {
	        // In landscape the bars are semi-transparent over the video. Both orientations give
	        // the labels the same dark background with alpha 167.
	        _appBarLayout.Alpha = 0.6f;
	        _bottomBarContainer.Alpha = 0.6f;
            _timeLabel.SetBackgroundColor(new Color(32, 32, 32, 167));
            _channelInfoLabel.SetBackgroundColor(new Color(32, 32, 32, 167));
            HideStatusBarIfNeed();
        }

        private void HideStatusBarIfNeed()
        {
            // Only adds the fullscreen flag when the setting is on. Nothing here clears it.
            if (_settings.HideBar)
            {
                Window.AddFlags(WindowManagerFlags.Fullscreen);
                Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);
            }
        }

        private void InitializePortraitOrientation()
        {
	        _appBarLayout.Alpha = 1.0f;
	        _bottomBarContainer.Alpha = 1.0f;
            _timeLabel.SetBackgroundColor(new Color(32, 32, 32, 167));
            _channelInfoLabel.SetBackgroundColor(new Color(32, 32, 32, 167));
            HideStatusBarIfNeed();
        }

        private void SetPreventSleep(bool isActive)
        {
            try
            {
                // The wake lock is a full lock that also wakes the device when acquired.
                if (_wakeLock == null)
                {
                    var powerManager = (PowerManager) GetSystemService(PowerService);
	                _wakeLock = powerManager.NewWakeLock(
		                WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup, "WakeLock");
                }

                if (isActive)
                {
                    Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                    // Acquire only when the lock is not held and release only when it is, so
                    // repeated calls with the same flag leave one hold or none.
                    if (!_wakeLock.IsHeld)
                    {
						_wakeLock.Acquire();
                    }
                }
                else
                {
                    Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                    if (_wakeLock.IsHeld)
                    {
						_wakeLock.Release();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "7F274F57-3F98-4F0C-87DF-3B9ADC574D40", "Ошибка при установке блокировки спящего режима");
            }
        }

        private FullscreenPresenter CreatePresenter(
	        IServer server,
	        GridView currentView,
	        int cameraPosition,
	        VideoModeTypes mode,
	        DateTime archiveTimestamp,
	        AppSettingsManager appSettingsManager)
        {
            FullscreenPresenter presenter;
            // Transcoding turns off both H264 and HEVC, while MJPEG is always offered. For
            // example, with transcoding off and only an H264 codec present, the set is {H264,
            // Mjpeg}.
            var transcodingEnabled = _videoSettings.Transcoding;
            var fps = _videoSettings.FpsFullscreen;
            var codecProvider = new CodecAvailabilityProvider();
            var isH264Available = !transcodingEnabled && codecProvider.IsH264CodecAvailable();
            var isHevcAvailable = !transcodingEnabled && codecProvider.IsHevcCodecAvailable();
            var availableFormats = new HashSet<VideoStreamFormat>();
            if (isH264Available)
            {
                availableFormats.Add(VideoStreamFormat.H264);
            }
            if (isHevcAvailable)
            {
                availableFormats.Add(VideoStreamFormat.Hevc);
            }

            availableFormats.Add(VideoStreamFormat.Mjpeg);

            presenter = new FullscreenPresenter(
                this,
                server,
                currentView,
                cameraPosition,
                archiveTimestamp,
                appSettingsManager,
	            mode,
	            availableFormats,
	            fps);

            return presenter;
        }

        private void InitializeViews(int currentPage)
        {
            // Must run before any method touches the labels, bars or pager. The labels are looked
            // up last, after the pager is set up.
            SetContentView(Resource.Layout.activity_fullscreen);
            _bottomBarContainer = FindViewById<FrameLayout>(Resource.Id.bottom_bar_container);
            _appBarLayout = FindViewById<AppBarLayout>(Resource.Id.toolbar_container);
            _toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            InitializePager(currentPage);

            if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
            {
	            _bottomBarContainer.Alpha = 0.6f;
	            _appBarLayout.Alpha = 0.6f;
            }

            _timeLabel = FindViewById<AppCompatTextView>(Resource.Id.time_tv);
            _channelInfoLabel = FindViewById<AppCompatTextView>(Resource.Id.channel_info);
        }

        private void InitializePager(int currentPage)
        {
            _pager = FindViewById<DisablablePager>(Resource.Id.viewpager);
            // The adapter also tells the pager whether paging is allowed. Its CurrentPageIndex is
            // kept equal to the pager position here and in OnPageSelected.
            _adapter = new FullscreenViewPagerAdapter(_pages);
            _pager.Adapter = _adapter;
            _pager.CurrentItem = currentPage;
            _pager.PageSelected += OnPageSelected;
            _pager.PagingAvailabilityProvider = _adapter;
            _adapter.CurrentPageIndex = currentPage;
        }

        private void OnPageSelected(object sender, ViewPager.PageSelectedEventArgs pageSelectedEventArgs)
        {
            // The presenter switches camera first, so the listener, title and connection
            // parameters below all refer to the new camera. The mode is then forced back to
            // realtime.
            _presenter.OnSwitchCamera(pageSelectedEventArgs.Position);
            _onSwitchChannelListener?.OnSwitchChannel(_presenter.CurrentCamera, _presenter.CurrentServer);
            _presenter.OnSwitchMode(VideoModeTypes.RealtimeVideo);
            InvalidateOptionsMenu();
            Title = _presenter.CurrentCamera?.Name ?? LocalizationResource.Error;
            // The old controller is stopped and detached before the old page is reset to the
            // loading state and loses its surface subscriptions.
            _playerController.Stop();
            _playerController.PlayerStateChanged -= OnPlayerStateChanged;
            _playerController.FrameReceived -= PlayerControllerOnFrameReceived;
            _playerController.FailedToDecodeVideo -= OnFailedToDecodeVideo;
            var oldPlayerView = _pages[_previousPage];
            oldPlayerView.SetZoomAvailability(true);
            oldPlayerView.H264Display.Visibility = ViewStates.Invisible;
            oldPlayerView.SetLoadingIndicatorVisibility(true);
            oldPlayerView.H264Display.SurfaceCreatedEvent -= RestartPlayer;
	        oldPlayerView.H264Display.SurfaceChangedEvent -= ReassignSurface;
            _previousPage = pageSelectedEventArgs.Position;
            var currentPlayerView = GetCurrentVideoPlayerView();
            // Surface is taken from the new page before the new controller plays into it.
            Surface = currentPlayerView.H264Display.Surface;
            currentPlayerView.SetVideoDisplayVisibility(_presenter.CurrentVideoParams.VideoFormat);
            // Reporting Starting at once shows the loading indicator on the new page before any
            // frame arrives.
            OnPlayerStateChanged(this, PlayerState.Starting);
            _playerController = new VideoPlayerController(this, this);
            _playerController.PlayerStateChanged += OnPlayerStateChanged;
            _playerController.FrameReceived += PlayerControllerOnFrameReceived;
            _playerController.FailedToDecodeVideo += OnFailedToDecodeVideo;
            _decodingFailuresCount = 0;
            PlayVideo();
            ResizeVideoDisplay();
            currentPlayerView.H264Display.SurfaceCreatedEvent += RestartPlayer;
	        currentPlayerView.H264Display.SurfaceChangedEvent += ReassignSurface;
            _adapter.CurrentPageIndex = pageSelectedEventArgs.Position;
        }

        private void OnVideoRequested(VideoRequestedEventArgs args)
        {
            // Restarts the current controller with the parameters the presenter requested. The
            // surface is refreshed before Play.
            var connectionParams = args.ChannelConnectionParams;
            var realtimeAllowed = args.RealtimeAllowed;
            var archiveAllowed = _presenter.IsArchiveAllowed();
            _playerController.Stop();
            var currentPageView = GetCurrentVideoPlayerView();
            currentPageView.SetLoadingIndicatorVisibility(loadingIndicatorVisible: true);
            currentPageView.SetVideoDisplayVisibility(connectionParams.VideoFormat);
            Surface = currentPageView.H264Display.Surface;
            _playerController.Play(connectionParams, realtimeAllowed, archiveAllowed);
			
			// Once playback has started, the feature flags and toolbar button visibility are
			// recomputed for the requested mode. With no current camera the toolbar is left as it
			// was.
			var currentChannel = _presenter.CurrentCamera;
			if (currentChannel == null)
			{
				return;
			}
			var server = _presenter.CurrentServer;
			var screenshotAvailable = _presenter.CurrentVideoParams.ScreenshotAvailable();
			var scenariosAvailable = server.ServerConfig.EnabledFeatures.CanRunUserScenarios && currentChannel.UserScenarios.Any();
			_featureAvailability = new FeatureAvailabilityProvider(
				server.ServerConfig.EnabledFeatures.CanPtz, currentChannel.IsPtzEnabled,
				server.ServerConfig.EnabledFeatures.CanReceiveSound, currentChannel.IsSoundEnabled,
				screenshotAvailable, currentChannel.AllowedRealtime,
				currentChannel.IsArchiveEnabled, scenariosAvailable);

            _toolbarFragment.SetToolbarButtonsVisibility(
	            new Dictionary<ToolbarButtonType, bool>
	            {
		            {ToolbarButtonType.Screenshot, _featureAvailability.IsScreenshotAvailableForVideoMode(connectionParams.VideoMode)},
		            {ToolbarButtonType.Ptz, _featureAvailability.IsPtzAvailable()},
		            {ToolbarButtonType.ShowUserScenarios, _featureAvailability.AreScenariosAllowed(connectionParams.VideoMode)}
	            });
        }

        private VideoPlayerView GetCurrentVideoPlayerView()
        {
            // The current page is always the pager's current item, so all per-page calls follow
            // the visible camera.
            var curPosition = _pager.CurrentItem;
            return _pages[curPosition];
        }

		private void DecodeFrameAsync(RawFrame frame)
        {
            try
            {
                var playerView = GetCurrentVideoPlayerView();
                // A new task starts only when none exists or the last one has finished. Frames
                // arriving while one is pending or running are dropped.
                if (_decodeTask == null)
                {
                    _decodeTask = new FullscreenDecodeBitmapAsyncTask(playerView, DisplayWidth, DisplayHeight, this);
                    _decodeTask.Execute(frame);
                }
                else if (_decodeTask.GetStatus() == AsyncTask.Status.Finished)
                {
                    _decodeTask = new FullscreenDecodeBitmapAsyncTask(playerView, DisplayWidth, DisplayHeight, this);
                    _decodeTask.Execute(frame);
                }
            }
            catch (Exception)
            {
                // If creating or starting the task throws, the field is cleared so the next frame
                // starts a fresh task.
                _decodeTask = null;
            }
        }

        private void OnPlayerStateChanged(object sender, PlayerState videoPlayerState)
        {
			RunOnUiThread(() =>
            {
                try
                {
                    var currentPlayerView = GetCurrentVideoPlayerView();
                    // Each state first hides the placeholder. The four failure states then show
                    // their own placeholder and hide the loading indicator. ArchiveEnded and
                    // FrameSizeIsNotCorrect also stop the controller, while Error and AccessDenied
                    // do not.
                    currentPlayerView.SetPlaceholderType(PlaceholderType.Hidden);
                    if (videoPlayerState == PlayerState.ArchiveEnded)
                    {
                        currentPlayerView.SetPlaceholderType(PlaceholderType.ArchiveEnded);
                        currentPlayerView.SetLoadingIndicatorVisibility(loadingIndicatorVisible: false);
                        _playerController.Stop();
                        return;
                    }

                    if (videoPlayerState == PlayerState.FrameSizeIsNotCorrect)
                    {
                        MaxDecodedSize = _playerController.MaxDecodedSize;
                        currentPlayerView.SetPlaceholderType(PlaceholderType.FrameFormatIsToBigForDevice);
                        currentPlayerView.SetLoadingIndicatorVisibility(loadingIndicatorVisible: false);
                        _playerController.Stop();
                        return;
                    }

                    if (videoPlayerState == PlayerState.Error)
                    {
                        currentPlayerView.SetPlaceholderType(PlaceholderType.NoConnection);
                        currentPlayerView.SetLoadingIndicatorVisibility(loadingIndicatorVisible: false);
                        return;
                    }

                    if (videoPlayerState == PlayerState.AccessDenied)
                    {
                        currentPlayerView.SetPlaceholderType(PlaceholderType.NoAuthorization);
                        currentPlayerView.SetLoadingIndicatorVisibility(loadingIndicatorVisible: false);
                        return;
                    }

	                var videoFormat = _playerController.CurrentFormat;
	                if (videoFormat == VideoStreamFormat.H264 || videoFormat == VideoStreamFormat.Hevc)
	                {
		                // For surface formats the display is transparent only once Started; before
		                // that it shows the frame background colour.
		                var color = videoPlayerState == PlayerState.Started
			                ? Android.Graphics.Color.Transparent
			                : AndroidColorUtils.GetColorFromResources(this, Resource.Color.player_frame_background);
		                currentPlayerView.H264Display.SetBackgroundColor(color);
	                }

	                var playBtnVisible = videoPlayerState == PlayerState.Starting;
	                currentPlayerView.SetLoadingIndicatorVisibility(playBtnVisible);
                }
                catch (Exception ex)
                {
                    Log.LogError(ex, "D5060DE3-065C-4789-88CB-BBE2DEE5DF55", "Ошибка при обработке события смены состояния плейера");
                }
            });
        }

        private void ResizeVideoDisplay()
        {
	        var statusBarHeight = 0;
	        var isStatusBarHidden = _settings.HideBar;
	        // The status bar height is added only when the setting hides it and the system
	        // dimension exists. For example, 360 by 640 dp at density 3 with a 72 px bar gives
	        // 1080 by 1992 px.
	        var statusBarHeightResourceId = Resources.GetIdentifier("status_bar_height", "dimen", "android");
	        if (statusBarHeightResourceId > 0 && isStatusBarHidden)
	        {
		        statusBarHeight = Resources.GetDimensionPixelSize(statusBarHeightResourceId);
	        }
	        var width = Resources.Configuration.ScreenWidthDp * Resources.DisplayMetrics.Density;
	        var height = Resources.Configuration.ScreenHeightDp * Resources.DisplayMetrics.Density + statusBarHeight;
			var displaySize = new Size((int)width, (int)height);
			GetCurrentVideoPlayerView().ResetZoomParameters(displaySize);
        }

        private void PlayVideo()
        {
            try
            {
                // Parameters are fetched fresh on each call, so they follow the presenter's
                // current camera and mode. Failures are only logged.
                var connectionParams = _presenter.GetConnectionParamsForCurrentCamera();
                var realtimeAllowed = _presenter.IsRealtimeAllowed();
                var archiveAllowed = _presenter.IsArchiveAllowed();
                _playerController.Play(connectionParams, realtimeAllowed, archiveAllowed);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "705fd6b2-aace-481b-9d26-7a133eebcde7", "error while trying to play video");
            }
        }

        private void OnPageTapped(Android.Graphics.PointF tapPosition)
        {
            var videoSourceFormat = _presenter.CurrentVideoParams.VideoFormat;
            var playerView = GetCurrentVideoPlayerView();
            View currentDisplay;
            if (videoSourceFormat == VideoStreamFormat.H264 || videoSourceFormat == VideoStreamFormat.Hevc)
            {
                currentDisplay = playerView.H264Display;
            }
            else
            {
                currentDisplay = playerView.MjpegDisplay;
            }

            var displayWidth = currentDisplay.Width;
            var displayHeight = currentDisplay.Height;
            var displayTop = currentDisplay.Top;
            var displaySize = new Size(displayWidth, displayHeight);
            // The tap Y is made relative to the display's top edge, while X is left as it is. For
            // example, a tap at y=500 on a display whose top is 120 becomes y=380.
            var point = new Point((int) tapPosition.X, (int) tapPosition.Y - displayTop);
            OnSingleTap(point, displaySize);
        }

        private void OnScaleChanged(object sender, float scale)
        {
            var toolbarFragment = _toolbarFragment as FullscreenPtzToolbarFragment;
            // Move-to mode is allowed only when the zoom is within 0.1 of 1: a scale of 1.05
            // allows it, while 1.2 does not.
            var isAvailable = Math.Abs(scale - 1.0f) < 0.1f;
            toolbarFragment?.SetMoveToModeAvailability(isAvailable);
        }

        private void RunMainActivityIfNeed()
        {
	        try
	        {
				var activityManager = (ActivityManager)GetSystemService(ActivityService);
		        var appTasks = activityManager.AppTasks.ToList();
		        var serversActivityName = typeof(MainActivity).Name;
		        var mainActivityName = typeof(MainActivity).Name;
		        // Looks for any app task whose base activity class name contains the MainActivity
		        // name, and starts MainActivity only when none is found. Failures are only logged.
		        var needToRunActivity = appTasks.Exists(task =>
		        {
			        var baseActivityName = task.TaskInfo.BaseActivity.ClassName;
			        return baseActivityName.Contains(serversActivityName) ||
			               baseActivityName.Contains(mainActivityName);
		        });

		        if (needToRunActivity)
		        {
			        return;
		        }

		        var intent = new Intent(this, typeof(MainActivity));
		        StartActivity(intent);
			}
	        catch (Exception ex)
	        {
		        Log.LogError(ex, "AC9FC715-DDCA-40EF-991D-B39A734140EE", "Error while run servers activity");
			}
		}

        private void PlayerControllerOnFrameReceived(object sender, FrameMetaInfoEventArgs args)
        {
            // Each frame updates the info label and broadcasts its timestamp.
            SetChannelInfo(args);
            SendFrameReceivedBroadcast(args.FrameTimestamp);
        }

        private void OnFailedToDecodeVideo()
        {
            _decodingFailuresCount++;
            // Up to ten failures each restart playback on the same controller through PlayVideo on
            // the UI thread. The next failure shows the no-connection state without retrying.
            if (_decodingFailuresCount > MaxDecodingFailuresCount)
            {
                Log?.LogError(
                    "e7d28f25-0166-45ba-a121-18676fffd0f1",
                    $"Fail decode video more than {MaxDecodingFailuresCount} times. " +
                    $"Set no connection. channel - {_presenter.CurrentCamera.Name}, streamType - {_presenter.CurrentStreamType}");
                OnPlayerStateChanged(this, PlayerState.Error);
                return;
            }

            RunOnUiThread(() =>
            {
                Log?.LogError("2b6df066-c979-4401-9094-182e08224d31",
                    $"Failed to decode video stream. channel - {_presenter.CurrentCamera.Name}, streamType - {_presenter.CurrentStreamType}");
                PlayVideo();
            });
        }

        private async Task<Bitmap> GetSnapshotOfH264ViewAsync()
        {
            try
            {
                var screenshotMaker = new H264ScreenshotMaker();
				var serverParams = _presenter.GetConnectionParamsForCurrentCamera().ServerParams;
				var cameraId = _presenter.CurrentCamera.CameraId;
                // The H264 snapshot is requested from the server at the last reported frame size.
                // Archive mode adds the current archive start time. Other modes, and any failure,
                // give null.
                switch (_presenter.CurrentMode)
                {
                    case VideoModeTypes.RealtimeVideo:
                        return await screenshotMaker.MakeScreenshotAsync(serverParams, cameraId, _frameHeight, _frameWidth);
                    case VideoModeTypes.Archive:
						return await screenshotMaker.MakeScreenshotAsync(serverParams, cameraId, _frameHeight, _frameWidth, _presenter.CurrentArchiveParams.StartTime);
	                default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "AC9FC715-AACA-40EF-991D-B39A734140EE", "Error while trying to capture screenshot");
            }

            return null;
        }

        private void ReassignSurface(Surface surface)
        {
            // Only records the new surface; the next controller start or play request uses it.
            Surface = surface;
        }

        private void RestartPlayer()
        {
            RestartPlayer(Surface);
        }

        private void RestartPlayer(Surface surface)
		{
			// The old controller's handlers are detached before it is stopped, so events it raises
			// later no longer reach this activity.
			Surface = surface;
			if (_playerController != null)
			{
				_playerController.FrameReceived -= PlayerControllerOnFrameReceived;
				_playerController.PlayerStateChanged -= OnPlayerStateChanged;
				_playerController.FailedToDecodeVideo -= OnFailedToDecodeVideo;
				_playerController.Stop();
			}
			try
			{
				_playerController = new VideoPlayerController(this, this);
				_playerController.FrameReceived += PlayerControllerOnFrameReceived;
				_playerController.FailedToDecodeVideo += OnFailedToDecodeVideo;
				_playerController.PlayerStateChanged += OnPlayerStateChanged;
				GetCurrentVideoPlayerView()?.SetVideoDisplayVisibility(_presenter.CurrentVideoParams.VideoFormat);
				// The new controller starts with a zero failure count and the display matching the
				// current format, then plays at once.
				_decodingFailuresCount = 0;
				PlayVideo();
			}
			catch (Exception ex)
			{
				Log.LogError(ex, "e45d4c17-1437-45e4-acb7-3a9d03bdfa59", "Couldnt start video when creating surface");
			}
		}

		private void OnUnhandledExceptionReceived(object sender, System.UnhandledExceptionEventArgs e)
		{
			// Logs the crash; the cast gives null when the thrown object is not an Exception.
			var ex = e.ExceptionObject as Exception;
			Log.LogError(ex, "87f168ef-9f81-4f32-b037-2765f5173895", "CRASH: Unhandled error", true);
		}
    }
}
