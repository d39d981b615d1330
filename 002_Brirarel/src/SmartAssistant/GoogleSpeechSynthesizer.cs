using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Speech.Tts;
using Core.Helpers.Logging;
using Core.Helpers.SmartAssistant.Chat;
using Core.Helpers.SmartAssistant.SpeechKit.SpeechSynthesis;
using Xamarin.Essentials;
using Locale = Java.Util.Locale;

namespace Brirarel.SmartAssistant
{
	/// <summary>
	/// Speaks the assistant's messages, one after another, through the device's text-to-speech
	/// engine. SpeakingCompleted comes for each message once it has been said, or could not be
	/// (no engine, no text), on the main thread; not for messages cut short by StopSpeakingAsync.
	/// </summary>
	internal sealed class GoogleSpeechSynthesizer : ISpeechSynthesizer
	{
		private readonly string _locale;
		private readonly ILogger _logger;
		private readonly TaskCompletionSource<bool> _initialization = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
		private readonly Dictionary<string, MessageVm> _messagesBeingSpoken = new Dictionary<string, MessageVm>();
		private readonly TextToSpeech _textToSpeech;

		public GoogleSpeechSynthesizer(Context context, string locale, ILogger logger)
		{
			_locale = locale;
			_logger = logger;
			_textToSpeech = new TextToSpeech(context, new InitListener(this));
		}

		public event EventHandler<MessageVm> SpeakingCompleted;

		/// <summary>
		/// Returns once the message is queued, not when it has been said.
		/// </summary>
		public async Task SpeakMessageAsync(MessageVm message)
		{
			var isEngineReady = await _initialization.Task;
			if (!isEngineReady || string.IsNullOrEmpty(message?.Text))
			{
				RaiseSpeakingCompleted(message);
				return;
			}

			var utteranceId = Guid.NewGuid().ToString();
			lock (_messagesBeingSpoken)
			{
				_messagesBeingSpoken[utteranceId] = message;
			}

			if (_textToSpeech.Speak(message.Text, QueueMode.Add, null, utteranceId) != OperationResult.Success)
			{
				_logger.LogError("e1a7f3c5-6b28-4d90-b5e4-0c9d2a81f67b", "The text-to-speech engine did not take the message");
				OnUtteranceEnded(utteranceId, true);
			}
		}

		/// <summary>
		/// Silences the engine and drops the messages queued.
		/// </summary>
		public Task StopSpeakingAsync()
		{
			lock (_messagesBeingSpoken)
			{
				_messagesBeingSpoken.Clear();
			}

			_textToSpeech.Stop();
			return Task.CompletedTask;
		}

		public void Dispose()
		{
			StopSpeakingAsync();
			_textToSpeech.Shutdown();
		}

		private void OnInit(OperationResult status)
		{
			if (status != OperationResult.Success)
			{
				_logger.LogError("7c52d9e0-1f4b-4a86-93d7-e5b0c3a6f218", $"The text-to-speech engine did not start: {status}");
				_initialization.TrySetResult(false);
				return;
			}

			// A language the engine lacks leaves it speaking its default one.
			var language = _textToSpeech.SetLanguage(Locale.ForLanguageTag(_locale));
			if (language == LanguageAvailableResult.MissingData || language == LanguageAvailableResult.NotSupported)
			{
				_logger.LogError("0f8b6e24-9a3d-4c71-8e15-d2a7b4c903e6", $"The text-to-speech engine has no {_locale}: {language}");
			}

			_textToSpeech.SetOnUtteranceProgressListener(new ProgressListener(this));
			_initialization.TrySetResult(true);
		}

		/// <summary>
		/// A message stopped on purpose is over without being completed.
		/// </summary>
		private void OnUtteranceEnded(string utteranceId, bool isCompleted)
		{
			MessageVm message;
			lock (_messagesBeingSpoken)
			{
				if (!_messagesBeingSpoken.TryGetValue(utteranceId, out message))
				{
					return;
				}

				_messagesBeingSpoken.Remove(utteranceId);
			}

			if (isCompleted)
			{
				RaiseSpeakingCompleted(message);
			}
		}

		private void RaiseSpeakingCompleted(MessageVm message)
		{
			MainThread.BeginInvokeOnMainThread(() => SpeakingCompleted?.Invoke(this, message));
		}

		private sealed class InitListener : Java.Lang.Object, TextToSpeech.IOnInitListener
		{
			private readonly GoogleSpeechSynthesizer _owner;

			public InitListener(GoogleSpeechSynthesizer owner)
			{
				_owner = owner;
			}

			public void OnInit(OperationResult status) => _owner.OnInit(status);
		}

		private sealed class ProgressListener : UtteranceProgressListener
		{
			private readonly GoogleSpeechSynthesizer _owner;

			public ProgressListener(GoogleSpeechSynthesizer owner)
			{
				_owner = owner;
			}

			public override void OnStart(string utteranceId)
			{
			}

			public override void OnDone(string utteranceId) => _owner.OnUtteranceEnded(utteranceId, true);

			public override void OnError(string utteranceId)
			{
				_owner._logger.LogError("4b9e0d63-2c7a-4f15-a8b1-6e3d9f70c52a", "The text-to-speech engine failed to say a message");
				_owner.OnUtteranceEnded(utteranceId, true);
			}

			public override void OnStop(string utteranceId, bool interrupted) => _owner.OnUtteranceEnded(utteranceId, false);
		}
	}
}
