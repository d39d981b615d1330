using System;
using System.Drawing;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Brirarel.Interfaces;
using Brirarel.Models;
using Brirarel.Presenters;
using Brirarel.UIControls.Manipulators;
using Brirarel.Util;
using Common.Helpers;
using Manager;
using Color = Android.Graphics.Color;

namespace Brirarel.Fragments
{
	/// <summary>
	/// Bottom bar of PTZ control: the joystick and zoom slider over the video, and the move-to,
	/// home, presets and focus buttons. Each appears once the camera has told what it can do; the
	/// PtzControlsPresenter drives the camera. In move-to mode a tap on the video turns the camera
	/// there.
	/// </summary>
	public class FullscreenPtzToolbarFragment : ToolbarFragment, IPtzView, IVideoDisplayTouchListener
	{
		private PtzControlsPresenter _presenter;
		private FrameLayout _manipulatorsContainer;
		private Joystick _joystick;
		private Slider _slider;
		private bool _moveToMode;

		/// <summary>
		/// The camera's stream parameters: its server and channel. Set before the fragment is shown.
		/// </summary>
		public ChannelConnectionParams ChannelConnectionParams { get; set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fullscreen_ptz_toolbar, container, false);
			_manipulatorsContainer = view.FindViewById<FrameLayout>(Resource.Id.ptz_manipulators_container);
			AddButton(view, Resource.Id.button_ptz_move_to, ToolbarButtonType.MoveToButton, () => _presenter?.OnToggleMoveToMode());
			AddButton(view, Resource.Id.button_ptz_go_home, ToolbarButtonType.GoHomeButton, () => _presenter?.OnGoHome());
			AddButton(view, Resource.Id.button_ptz_presets, ToolbarButtonType.PresetsButton, () => _presenter?.OnShowPresets());
			AddButton(view, Resource.Id.button_ptz_focus_near, ToolbarButtonType.FocusNearButton, () => _presenter?.OnFocusNear());
			AddButton(view, Resource.Id.button_ptz_focus_far, ToolbarButtonType.FocusFarButton, () => _presenter?.OnFocusFar());
			AddButton(view, Resource.Id.button_ptz_focus_auto, ToolbarButtonType.FocusAutoButton, () => _presenter?.OnAutoFocus());
			return view;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			// The presenter asks the camera for its capabilities at once, so the views it shows
			// must exist first.
			if (_presenter == null && ChannelConnectionParams != null)
			{
				_presenter = new PtzControlsPresenter(this, ChannelConnectionParams, AndroidApplicationManager.Log);
			}
		}

		public override void OnDestroy()
		{
			_joystick?.Clear();
			_slider?.Clear();
			base.OnDestroy();
		}

		public void ShowJoystick(ManipulatorCreationParams manipulatorParams)
		{
			if (!manipulatorParams.SupportMoving)
			{
				return;
			}

			RunOnUiThread(() =>
			{
				_joystick = new Joystick(Context, GetDisplaySize(), manipulatorParams.StepMovingMode, manipulatorParams.SupportDiagonalMoving);
				_joystick.Model.Move += point => _presenter.OnJoystickMoved(point);
				_joystick.Model.Stop += () => _presenter.OnManipulatorStopped();
				_manipulatorsContainer.AddView(_joystick);
			});
		}

		public void ShowSlider(ManipulatorCreationParams manipulatorParams)
		{
			if (!manipulatorParams.SupportZooming)
			{
				return;
			}

			RunOnUiThread(() =>
			{
				_slider = new Slider(Context, GetDisplaySize(), manipulatorParams.StepZoomMode);
				_slider.Model.Move += point => _presenter.OnContiniousZoom(point);
				_slider.Model.Stop += () => _presenter.OnManipulatorStopped();
				_slider.ZoomBtnClick += zoomIn => _presenter.OnStepZoom(zoomIn);
				_manipulatorsContainer.AddView(_slider);
			});
		}

		/// <summary>
		/// The camera's answers come off the main thread, so the buttons are set on it.
		/// </summary>
		void IPtzView.SetToolbarButtonVisibility(ToolbarButtonType button, bool isVisible)
		{
			RunOnUiThread(() => SetToolbarButtonVisibility(button, isVisible));
		}

		/// <summary>
		/// The camera's presets as a menu under the presets button; picking one turns the camera to it.
		/// </summary>
		public void ShowPresets(string[] presets)
		{
			if (presets == null || presets.Length == 0 || !ToolbarButtons.TryGetValue(ToolbarButtonType.PresetsButton, out var anchor))
			{
				return;
			}

			RunOnUiThread(() =>
			{
				var menu = new PopupMenu(Context, anchor, (int)GravityFlags.Top);
				for (var i = 0; i < presets.Length; i++)
				{
					menu.Menu.Add(0, i, i, presets[i]);
				}

				menu.MenuItemClick += (sender, args) => _presenter.OnGoToPreset(args.Item.ItemId);
				menu.Show();
			});
		}

		public void ToggleMoveToMode()
		{
			RunOnUiThread(() => ShowMoveToMode(!_moveToMode));
		}

		/// <summary>
		/// Move-to needs the whole picture on screen, so it is off while the video is zoomed.
		/// </summary>
		public void SetMoveToModeAvailability(bool isAvailable)
		{
			SetToolbarButtonAvailability(ToolbarButtonType.MoveToButton, isAvailable);
			if (!isAvailable && _moveToMode)
			{
				ShowMoveToMode(false);
			}
		}

		/// <summary>
		/// After a rotation the manipulators are sized for the new screen.
		/// </summary>
		public void ResizeJoystickAndSlider()
		{
			var displaySize = GetDisplaySize();
			_joystick?.UpdateSize(displaySize);
			_slider?.UpdateSize(displaySize);
		}

		public void OnSingleTap(Point tapPosition, Size videoDisplaySize)
		{
			if (_moveToMode)
			{
				_presenter?.OnMoveTo(tapPosition, videoDisplaySize);
			}
		}

		private void AddButton(View view, int buttonId, ToolbarButtonType type, Action onClick)
		{
			var button = view.FindViewById<AppCompatImageButton>(buttonId);
			button.Click += (sender, args) => onClick();
			ToolbarButtons[type] = button;
			// Shown once the camera's capabilities say it has the function.
			SetToolbarButtonVisibility(type, false);
		}

		/// <summary>
		/// The move-to button is lit in the accent colour while the mode is on.
		/// </summary>
		private void ShowMoveToMode(bool isOn)
		{
			_moveToMode = isOn;
			if (ToolbarButtons.TryGetValue(ToolbarButtonType.MoveToButton, out var button))
			{
				button.SetBackgroundColor(isOn ? AndroidColorUtils.GetColorFromResources(Context, Resource.Color.colorAccent) : Color.Transparent);
			}
		}

		private Size GetDisplaySize()
		{
			var metrics = Resources.DisplayMetrics;
			return new Size(metrics.WidthPixels, metrics.HeightPixels);
		}

		private void RunOnUiThread(Action action)
		{
			if (Activity == null)
			{
				return;
			}

			Activity.RunOnUiThread(() =>
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					AndroidApplicationManager.Log.LogError(ex, "9b4e2a71-c5d8-4f36-8e0b-3a7d1f6c2e59", "Error while showing PTZ controls");
				}
			});
		}
	}
}
