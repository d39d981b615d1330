using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Speech;
using Core.Helpers.Logging;
using Core.Helpers.SmartAssistant.SpeechKit.SpeechRecognition;
using Xamarin.Essentials;

namespace Brirarel.SmartAssistant
{
	/// <summary>
	/// One phrase per start through Android's SpeechRecognizer: the words heard so far come as
	/// Recognizing, the phrase as RecognitionCompleted (empty when nothing was made out), and a
	/// failure of the service or its connection as ErrorRecognitionConnecting. Stopping drops the
	/// phrase being heard. The recognizer is used on the main thread only, as Android requires.
	/// </summary>
	internal sealed class GoogleSpeechRecognizer : ISpeechRecognizer
	{
		private readonly Context _context;
		private readonly string _locale;
		private readonly ILogger _logger;

		private SpeechRecognizer _recognizer;
		private bool _isListening;

		public GoogleSpeechRecognizer(Context context, string locale, ILogger logger)
		{
			_context = context;
			_locale = locale;
			_logger = logger;
		}

		public event Action<string> RecognitionCompleted;
		public event Action ErrorRecognitionConnecting;
		public event Action<string> Recognizing;

		/// <summary>
		/// False when the device has no recognition service. A phrase still being heard is dropped
		/// for the new one.
		/// </summary>
		public Task<bool> StartContinuousRecognitionAsync()
		{
			return MainThread.InvokeOnMainThreadAsync(() =>
			{
				if (!SpeechRecognizer.IsRecognitionAvailable(_context))
				{
					_logger.LogError("5d0c8a71-3e29-4b6f-a8d4-91c7e2f05b36", "Speech recognition is not available on the device");
					return false;
				}

				if (_recognizer == null)
				{
					_recognizer = SpeechRecognizer.CreateSpeechRecognizer(_context);
					_recognizer.SetRecognitionListener(new RecognitionListener(this));
				}
				else
				{
					_recognizer.Cancel();
				}

				var intent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
				intent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
				intent.PutExtra(RecognizerIntent.ExtraLanguage, _locale);
				intent.PutExtra(RecognizerIntent.ExtraPartialResults, true);

				_isListening = true;
				_recognizer.StartListening(intent);
				return true;
			});
		}

		public Task StopContinuousRecognitionAsync()
		{
			return MainThread.InvokeOnMainThreadAsync(() =>
			{
				if (!_isListening)
				{
					return;
				}

				_isListening = false;
				_recognizer?.Cancel();
			});
		}

		public void Dispose()
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				_isListening = false;
				_recognizer?.Destroy();
				_recognizer = null;
			});
		}

		private void OnPartialResults(Bundle partialResults)
		{
			var heard = FirstResult(partialResults);
			if (_isListening && !string.IsNullOrEmpty(heard))
			{
				Recognizing?.Invoke(heard);
			}
		}

		private void OnResults(Bundle results)
		{
			if (!_isListening)
			{
				return;
			}

			_isListening = false;
			RecognitionCompleted?.Invoke(FirstResult(results) ?? string.Empty);
		}

		private void OnError(SpeechRecognizerError error)
		{
			if (!_isListening)
			{
				return;
			}

			_isListening = false;

			// Silence, or speech that matched nothing, ends the phrase empty; anything else means
			// the service could not be used.
			if (error == SpeechRecognizerError.SpeechTimeout || error == SpeechRecognizerError.NoMatch)
			{
				RecognitionCompleted?.Invoke(string.Empty);
				return;
			}

			_logger.LogError("c84e2b19-07f6-4d53-9a1e-3b6f5d28e704", $"Speech recognition error: {error}");
			ErrorRecognitionConnecting?.Invoke();
		}

		/// <summary>
		/// The service's best guess comes first.
		/// </summary>
		private static string FirstResult(Bundle results)
		{
			return results?.GetStringArrayList(SpeechRecognizer.ResultsRecognition)?.FirstOrDefault();
		}

		private sealed class RecognitionListener : Java.Lang.Object, IRecognitionListener
		{
			private readonly GoogleSpeechRecognizer _owner;

			public RecognitionListener(GoogleSpeechRecognizer owner)
			{
				_owner = owner;
			}

			public void OnBeginningOfSpeech()
			{
			}

			public void OnBufferReceived(byte[] buffer)
			{
			}

			public void OnEndOfSpeech()
			{
			}

			public void OnError(SpeechRecognizerError error) => _owner.OnError(error);

			public void OnEvent(int eventType, Bundle @params)
			{
			}

			public void OnPartialResults(Bundle partialResults) => _owner.OnPartialResults(partialResults);

			public void OnReadyForSpeech(Bundle @params)
			{
			}

			public void OnResults(Bundle results) => _owner.OnResults(results);

			public void OnRmsChanged(float rmsdB)
			{
			}
		}
	}
}
