using System.Globalization;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.SmartAssistant.SpeechKit;
using Core.Helpers.SmartAssistant.SpeechKit.SpeechRecognition;
using Core.Helpers.SmartAssistant.SpeechKit.SpeechSynthesis;
using Application = Android.App.Application;

namespace Brirarel.SmartAssistant
{
	/// <summary>
	/// The assistant's speech on Android's own services: Google's speech recognition and the
	/// device's text-to-speech engine, both in the app's language. They run on the device and take
	/// no key, so the service key the assistant hands out is not used.
	/// </summary>
	public class GoogleSpeechServicesFactory : ISpeechServicesFactory
	{
		private readonly ILogger _logger;

		public GoogleSpeechServicesFactory(ILogger logger)
		{
			_logger = logger;
		}

		public ISpeechRecognizer GetSpeechRecognizer(string serviceKey)
		{
			return new GoogleSpeechRecognizer(Application.Context, GetSpeechLocale(), _logger);
		}

		public ISpeechSynthesizer GetSpeechSynthesizer(string serviceKey)
		{
			return new GoogleSpeechSynthesizer(Application.Context, GetSpeechLocale(), _logger);
		}

		/// <summary>
		/// Russian for the Russian interface, English for any other.
		/// </summary>
		private static string GetSpeechLocale()
		{
			var culture = LocalizationManager.Instance.CurrentCulture ?? CultureInfo.CurrentUICulture;
			return culture.TwoLetterISOLanguageName == "ru" ? SpeechLocales.Russian : SpeechLocales.English;
		}
	}
}
