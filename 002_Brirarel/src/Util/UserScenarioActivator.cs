using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Widget;
using Core.Common.UserScenarios;
using Core.Helpers.ConnectionParameters;
using Core.Helpers.Localization;
using Core.Helpers.Network;
using Manager;

namespace Brirarel.Util
{
	/// <summary>
	/// Runs a user scenario on its camera's server and tells the user how it went.
	/// </summary>
	public class UserScenarioActivator
	{
		/// <summary>
		/// The server's answer when it has started the scenario, as it answers its other commands.
		/// </summary>
		private const string SuccessAnswer = "true";

		private readonly Context _context;
		private readonly ServerConnectionParams _serverParams;

		public UserScenarioActivator(Context context, ServerConnectionParams serverParams)
		{
			_context = context;
			_serverParams = serverParams;
		}

		/// <summary>
		/// GET {url}/command?type=runuserscenario&amp;scenarioid={id}&amp;channelid={camera}&amp;usertype={type},
		/// logged in as the server's other requests are. Failures are logged and shown, never thrown.
		/// </summary>
		public async Task ActivateUserScenarioAsync(UserScenario scenario, Guid cameraId)
		{
			var started = false;
			try
			{
				var url = $"{_serverParams.Url}/command?type=runuserscenario&scenarioid={scenario.Id}" +
					$"&channelid={cameraId}&usertype={_serverParams.GetUserType()}";
				var httpClient = new McHttpClient(AndroidApplicationManager.Log);
				var answer = await httpClient.GetStringAsync(url, _serverParams.User, _serverParams.Password,
					_serverParams.UseActiveDirectory);
				started = answer != null && answer.Trim().Equals(SuccessAnswer, StringComparison.OrdinalIgnoreCase);
				if (!started)
				{
					AndroidApplicationManager.Log.LogError("5d2f7c81-0b9e-4a63-8e47-c1a9f3d2b605",
						$"User scenario {scenario.Id} was not started on camera {cameraId}: {answer}");
				}
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "a1e6c4b9-3f72-48d0-b5e8-6d0c2f9a7e14", "Error while starting a user scenario");
			}

			var message = started
				? $"{LocalizationResource.UserScenarioStarted}: {scenario.Name}"
				: LocalizationResource.UserScenarioFailed;
			new Handler(Looper.MainLooper).Post(() => Toast.MakeText(_context, message, ToastLength.Short).Show());
		}
	}
}
