using Common.Helpers;

namespace Brirarel.Util
{
	/// <summary>
	/// Which fullscreen features a camera offers in each video mode: what the server allows the
	/// user, combined with what the camera has.
	/// </summary>
	public class FeatureAvailabilityProvider
	{
		private readonly bool _serverCanPtz;
		private readonly bool _cameraPtzEnabled;
		private readonly bool _serverCanReceiveSound;
		private readonly bool _cameraSoundEnabled;
		private readonly bool _screenshotAvailable;
		private readonly bool _realtimeAllowed;
		private readonly bool _archiveEnabled;
		private readonly bool _scenariosAvailable;

		/// <param name="screenshotAvailable">Whether the current stream's format can be captured.</param>
		/// <param name="scenariosAvailable">Whether the user may run scenarios and the camera has any.</param>
		public FeatureAvailabilityProvider(bool serverCanPtz, bool cameraPtzEnabled, bool serverCanReceiveSound,
			bool cameraSoundEnabled, bool screenshotAvailable, bool realtimeAllowed, bool archiveEnabled, bool scenariosAvailable)
		{
			_serverCanPtz = serverCanPtz;
			_cameraPtzEnabled = cameraPtzEnabled;
			_serverCanReceiveSound = serverCanReceiveSound;
			_cameraSoundEnabled = cameraSoundEnabled;
			_screenshotAvailable = screenshotAvailable;
			_realtimeAllowed = realtimeAllowed;
			_archiveEnabled = archiveEnabled;
			_scenariosAvailable = scenariosAvailable;
		}

		/// <summary>
		/// PTZ steers the live camera, so it also needs the right to watch it live.
		/// </summary>
		public bool IsPtzAvailable()
		{
			return _serverCanPtz && _cameraPtzEnabled && _realtimeAllowed;
		}

		/// <summary>
		/// A screenshot is taken of the video shown, so the mode must be open to the user.
		/// </summary>
		public bool IsScreenshotAvailableForVideoMode(VideoModeTypes mode)
		{
			return _screenshotAvailable && IsModeAllowed(mode);
		}

		public bool IsSoundAvailableForVideoMode(VideoModeTypes mode)
		{
			return _serverCanReceiveSound && _cameraSoundEnabled && IsModeAllowed(mode);
		}

		/// <summary>
		/// Scenarios act on the camera now, so they are offered with live video only.
		/// </summary>
		public bool AreScenariosAllowed(VideoModeTypes mode)
		{
			return _scenariosAvailable && mode != VideoModeTypes.Archive && _realtimeAllowed;
		}

		private bool IsModeAllowed(VideoModeTypes mode)
		{
			return mode == VideoModeTypes.Archive ? _archiveEnabled : _realtimeAllowed;
		}
	}
}
