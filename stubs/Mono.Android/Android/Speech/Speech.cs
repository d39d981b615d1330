// Stands in for Android.Speech and Android.Speech.Tts of Mono.Android. Nothing is heard and
// nothing is said aloud: the recognizer hears the phrase a run gives it (SpeechRecognizer.NextPhrase,
// a hook of this stand-in), or nothing, and reports it as a recognition service does; the speech
// engine takes each text to speak and reports it started and done. Listeners hear on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Speech
{
    public enum SpeechRecognizerError
    {
        NetworkTimeout = 1,
        Network = 2,
        Audio = 3,
        Server = 4,
        Client = 5,
        SpeechTimeout = 6,
        NoMatch = 7,
        RecognizerBusy = 8,
        InsufficientPermissions = 9
    }

    public interface IRecognitionListener : IJavaObject
    {
        void OnBeginningOfSpeech();
        void OnBufferReceived(byte[] buffer);
        void OnEndOfSpeech();
        void OnError(SpeechRecognizerError error);
        void OnEvent(int eventType, Bundle @params);
        void OnPartialResults(Bundle partialResults);
        void OnReadyForSpeech(Bundle @params);
        void OnResults(Bundle results);
        void OnRmsChanged(float rmsdB);
    }

    public static class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string ExtraPartialResults = "android.speech.extra.PARTIAL_RESULTS";
        public const string LanguageModelFreeForm = "free_form";
    }

    public class SpeechRecognizer : Java.Lang.Object
    {
        public const string ResultsRecognition = "results_recognition";

        private static readonly object Gate = new object();
        private static string _nextPhrase;

        private IRecognitionListener _listener;
        private int _session;

        private SpeechRecognizer()
        {
        }

        /// <summary>
        /// Hook of this stand-in (no Android member): the phrase the next listening session hears,
        /// heard once. Without one, listening hears nothing and ends in SpeechTimeout.
        /// </summary>
        public static string NextPhrase
        {
            get
            {
                lock (Gate)
                    return _nextPhrase;
            }
            set
            {
                lock (Gate)
                    _nextPhrase = value;
            }
        }

        public static SpeechRecognizer CreateSpeechRecognizer(Context context) => new SpeechRecognizer();

        /// <summary>A recognition service is installed (Google's, on a phone with Play services).</summary>
        public static bool IsRecognitionAvailable(Context context) => true;

        public void SetRecognitionListener(IRecognitionListener listener) => _listener = listener;

        /// <summary>
        /// Listens on the main thread's turn: ready, then the phrase given (partial results word by
        /// word, then the result), or a timeout when none was.
        /// </summary>
        public void StartListening(Intent recognizerIntent)
        {
            var session = ++_session;
            string phrase;
            lock (Gate)
            {
                phrase = _nextPhrase;
                _nextPhrase = null;
            }
            Post(session, l => l.OnReadyForSpeech(new Bundle()));
            if (phrase == null)
            {
                Post(session, l => l.OnError(SpeechRecognizerError.SpeechTimeout));
                return;
            }
            Post(session, l => l.OnBeginningOfSpeech());
            var words = phrase.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (var count = 1; count <= words.Length; count++)
            {
                var heard = string.Join(" ", words.Take(count));
                Post(session, l => l.OnPartialResults(Results(heard)));
            }
            Post(session, l => l.OnEndOfSpeech());
            Post(session, l => l.OnResults(Results(phrase)));
        }

        /// <summary>Ends the session: what was heard so far comes as its result.</summary>
        public void StopListening()
        {
        }

        /// <summary>Drops the session: its listener hears nothing more of it.</summary>
        public void Cancel() => _session++;

        public void Destroy()
        {
            _session++;
            _listener = null;
        }

        private void Post(int session, Action<IRecognitionListener> callback) =>
            Looper.MainLooper.Enqueue(() =>
            {
                var listener = _listener;
                if (session == _session && listener != null)
                    callback(listener);
            });

        private static Bundle Results(string text)
        {
            var results = new Bundle();
            results.Put(ResultsRecognition, new List<string> { text });
            return results;
        }
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult
    {
        Error = -1,
        Success = 0
    }

    public enum LanguageAvailableResult
    {
        NotSupported = -2,
        MissingData = -1,
        Available = 0,
        CountryAvailable = 1,
        CountryVarAvailable = 2
    }

    public enum QueueMode
    {
        Flush = 0,
        Add = 1
    }

    public abstract class UtteranceProgressListener : Java.Lang.Object
    {
        public abstract void OnStart(string utteranceId);

        public abstract void OnDone(string utteranceId);

        public abstract void OnError(string utteranceId);

        public virtual void OnStop(string utteranceId, bool interrupted)
        {
        }
    }

    /// <summary>
    /// A speech engine that is ready at once and speaks each text in no time: started, then done,
    /// on the main thread's turns. Stop ends what is queued, as interrupted.
    /// </summary>
    public class TextToSpeech : Java.Lang.Object
    {
        private readonly List<string> _queued = new List<string>();
        private UtteranceProgressListener _listener;
        private bool _shutDown;

        public TextToSpeech(Context context, IOnInitListener listener)
        {
            Looper.MainLooper.Enqueue(() => listener?.OnInit(OperationResult.Success));
        }

        public interface IOnInitListener : IJavaObject
        {
            void OnInit(OperationResult status);
        }

        public LanguageAvailableResult SetLanguage(Java.Util.Locale loc) =>
            loc == null ? LanguageAvailableResult.NotSupported : LanguageAvailableResult.CountryAvailable;

        public OperationResult SetOnUtteranceProgressListener(UtteranceProgressListener listener)
        {
            _listener = listener;
            return OperationResult.Success;
        }

        public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            if (_shutDown || text == null)
                return OperationResult.Error;
            lock (_queued)
            {
                if (queueMode == QueueMode.Flush)
                    Interrupt();
                _queued.Add(utteranceId);
            }
            Looper.MainLooper.Enqueue(() =>
            {
                lock (_queued)
                    if (!_queued.Contains(utteranceId))
                        return;
                _listener?.OnStart(utteranceId);
                lock (_queued)
                    if (!_queued.Remove(utteranceId))
                        return;
                _listener?.OnDone(utteranceId);
            });
            return OperationResult.Success;
        }

        public OperationResult Stop()
        {
            lock (_queued)
                Interrupt();
            return OperationResult.Success;
        }

        public void Shutdown()
        {
            _shutDown = true;
            Stop();
        }

        private void Interrupt()
        {
            var listener = _listener;
            foreach (var utteranceId in _queued)
                Looper.MainLooper.Enqueue(() => listener?.OnStop(utteranceId, true));
            _queued.Clear();
        }
    }
}
