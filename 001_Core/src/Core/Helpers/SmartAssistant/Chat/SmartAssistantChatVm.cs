/*
 * Runs the smart assistant chat screen. It shows the stored message history and sends typed,
 * spoken, quick-command and context-prompt text to the assistant. It also speaks assistant replies
 * through a speech synthesizer. InitializeAsync must run first: it checks server support, loads
 * the first page of history, connects, builds the speech recognizer and synthesizer from a key
 * fetched from the assistant, and starts a session. Messages added to the storage arrive in
 * OnMessageReceived, which adds them to Messages and, for assistant messages, speaks them and may
 * restart listening afterwards. Status changes requested through the assistant's ChangeStatus come
 * back through AssistantStatusChanged into RobotStatus, whose setter remaps them in silent mode.
 */
namespace Core.Helpers.SmartAssistant.Chat
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Core.Helpers.Exceptions;
    using Core.Helpers.GUI;
    using Core.Helpers.GUI.Utils;
    using Core.Helpers.Localization;
    using Core.Helpers.Logging;
    using Core.Helpers.Services;
    using Core.Helpers.Settings;
    using Core.Helpers.SmartAssistant.Communication;
    using Core.Helpers.SmartAssistant.Communication.Dto;
    using Core.Helpers.SmartAssistant.MessagesStorage;
    using Core.Helpers.SmartAssistant.Model;
    using Core.Helpers.SmartAssistant.SpeechKit;
    using Core.Helpers.SmartAssistant.SpeechKit.SpeechRecognition;
    using Core.Helpers.SmartAssistant.SpeechKit.SpeechSynthesis;
    using Prism.AppModel;
    using Prism.Common;
    using Prism.Navigation;
    using SharedLogic;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Convert = System.Convert;

    /// <summary>
    /// OnSleep and OnResume track whether the app is in the background, which blocks speaking and
    /// automatic listening after a reply. Destroy unsubscribes from the assistant, the storage and
    /// the speech services and disposes the speech services.
    /// </summary>
    public class SmartAssistantChatVm : BaseViewModel, IApplicationLifecycleAware, IDestructible
    {
        private readonly IAppSettingsManager _appSettingsManager;
        private readonly AvailableFeatures _availableFeatures;
        private readonly ICustomDialogService _customDialogService;
        private readonly ILogger _logger;
        private readonly IterativeMessageStorage _messagesStorage;
        private readonly INavigationService _navigationService;
        private readonly SmartAssistant _smartAssistant;
        private readonly ISpeechServicesFactory _speechServicesFactory;
        /// <summary>
        /// Set by OnSleep and cleared by OnResume. While true, assistant replies are not spoken and
        /// listening is not restarted after a reply.
        /// </summary>
        private bool _isAppInBackground;
        /// <summary>
        /// Cleared when a received message's action is ShowCamera, and it stays cleared until the
        /// next OnSleep. That OnSleep leaves the synthesizer speaking once and sets the flag back
        /// to true. Example: a ShowCamera reply arrives, later messages leave the flag alone, the
        /// app sleeps and speech goes on; a second sleep then stops speech.
        /// </summary>
        private bool _isAssistantSpeakingCancellationAllowed = true;
        /// <summary>
        /// Size of the last page LoadMessages fetched. -1 means no page has been fetched yet, and 0
        /// means the storage ran out, after which LoadMessages returns at once. The first page
        /// loaded by InitializeAsync does not update this field.
        /// </summary>
        private int _lastMessagesFromStorageCount = -1;
        /// <summary>
        /// Read from settings in the constructor and written back on each toggle from the chat
        /// menu. While true, replies are not spoken and RobotStatus shows SilenceMode for the idle
        /// and speaking states.
        /// </summary>
        private bool _isSilentMode;
        /// <summary>
        /// Backing field of IsSpeechInputAllowed. It gates the automatic restart of listening after
        /// a reply.
        /// </summary>
        private bool _isSpeechInputAllowed;
        /// <summary>
        /// Null until InitializeAsync builds it from the speech key, and it stays null if that
        /// setup fails.
        /// </summary>
        private ISpeechRecognizer _speechRecognizer;

        /// <summary>
        /// Built next to the recognizer in InitializeAsync. Whether it exists decides
        /// IsSpeechInputAllowed there.
        /// </summary>
        private ISpeechSynthesizer _speechSynthesizer;

        public SmartAssistantChatVm(
            SmartAssistant smartAssistant,
            ISpeechServicesFactory speechServicesFactory,
            ICustomDialogService customDialogService,
            ILogger logger,
            INavigationService navigationService,
            IAppSettingsManager appSettingsManager,
            IterativeMessageStorage messagesStorage,
            AvailableFeatures availableFeatures)
        {
            _logger = logger;
            _navigationService = navigationService;
            _appSettingsManager = appSettingsManager;
            _messagesStorage = messagesStorage;
            _availableFeatures = availableFeatures;
            // Every message added to the storage, whether its author is the user or the assistant,
            // is shown and handled by OnMessageReceived. Destroy removes this handler.
            _messagesStorage.MessageAdded += OnMessageReceived;
            // _isSilentMode is still false at this point because settings are read at the end of
            // the constructor, so Standby is stored as is even when silent mode was saved.
            RobotStatus = SmartAssistantStatus.Standby;
            IsSpeechInputSelected = true;
            Messages = new ObservableRangeCollection<BaseViewModel>();
            _customDialogService = customDialogService;
            _smartAssistant = smartAssistant;

            _speechServicesFactory = speechServicesFactory;

            // These three assistant events feed the context prompts, the person name and
            // RobotStatus. Destroy detaches them again.
            _smartAssistant.ContextActionsReceived += OnContextActionsReceived;
            _smartAssistant.FaceContextChanged += OnFaceContextChanged;
            _smartAssistant.AssistantStatusChanged += OnAssistantStatusChanged;

            ShowChatMenuCommand = new Command(ShowChatMenuAsync);
            ProcessChatMenuCommand = new Command(ProcessChatMenu);
            HideSmartAssistantChatCommand = new Command(HideSmartAssistantChat);
            StartPhraseRecognitionCommand = new Command(StartPhraseRecognition);
            StopSpeakingCommand = new Command(StopSpeaking);
            StopProcessingCommand = new Command(StopProcessing);
            StopListeningAssistantCommand = new Command(StopListeningAssistant);
            ShowQuickCommandsCommand = new Command(ShowQuickCommands);

            SwitchToKeyboardInputCommand = new Command(SwitchToKeyboardInput);
            SwitchToSpeechInputCommand = new Command(SwitchToSpeechInput);
            SendTextMessageCommand = new Command(SendTextMessageAsync);
            SelectContextSkillCommand = new Command(SelectContextSkill);
            ResetPersonContextCommand = new Command(ResetPersonContext);
            CancelSpeechRecognitionCommand = new Command(CancelSpeechRecognition);
            SelectQuickCommand = new Command(SelectQuickAction);
            LoadMessagesCommand = new Command(LoadMessages);
            // The panel raises QuickCommandSelected with a phrase, and OnQuickCommandSelected
            // sends that phrase like typed text.
            QuickCommandsPanelVm = new QuickCommandsPanelVm(availableFeatures);
            QuickCommandsPanelVm.QuickCommandSelected += OnQuickCommandSelected;
            // The hint bubble shows only on the first launch for the given version string, and
            // only when the server supports the assistant and is not a demo server. Several user
            // actions hide it afterwards.
            IsBubbleVisible = VersionTracking.IsFirstLaunchForVersion("3.2.0") && _availableFeatures.IsSmartAssistantSupported && !_availableFeatures.IsDemoServer;

            var settings = appSettingsManager.GetSettings();
            _isSilentMode = settings.IsSilentMode;
        }

        /// <summary>
        /// Raised only by HideSmartAssistantChat, and only when the quick command panel is already
        /// closed.
        /// </summary>
        public event EventHandler SmartAssistantChatHiding;

        /// <summary>
        /// Raised after the list, the prompts or the text box change so the view can scroll.
        /// Several callers pass a null sender and null arguments.
        /// </summary>
        public event EventHandler ScrollUpdatingRequested;

        public ICommand ShowChatMenuCommand { get; }

        public ICommand ProcessChatMenuCommand { get; }

        public ICommand HideSmartAssistantChatCommand { get; }

        public ICommand StartPhraseRecognitionCommand { get; }

        public ICommand StopSpeakingCommand { get; }

        public ICommand StopProcessingCommand { get; }

        public ICommand StopListeningAssistantCommand { get; }

        public ICommand ShowQuickCommandsCommand { get; }

        public ICommand SwitchToKeyboardInputCommand { get; }

        public ICommand SwitchToSpeechInputCommand { get; }

        public ICommand SelectContextSkillCommand { get; }

        /// <summary>
        /// The same command under a second name, so a binding to either name runs
        /// SelectContextSkill.
        /// </summary>
        public ICommand ContextPromptSelected => SelectContextSkillCommand;

        public ICommand SendTextMessageCommand { get; }

        public ICommand ResetPersonContextCommand { get; }

        public ICommand CancelSpeechRecognitionCommand { get; }

        public ICommand SelectQuickCommand { get; }

        public ICommand LoadMessagesCommand { get; }

        /// <summary>
        /// The whole collection is replaced on demo or unsupported servers and when history is
        /// cleared. Bindings must therefore follow the property change as well as the collection
        /// events.
        /// </summary>
        public ObservableRangeCollection<BaseViewModel> Messages
        {
            get => NotifyPropertyGet(() => Messages);
            private set => NotifyPropertySet(() => Messages, value);
        }

        public string TextMessage
        {
            get => NotifyPropertyGet(() => TextMessage);
            set => NotifyPropertySet(() => TextMessage, value);
        }

        public bool IsBubbleVisible { get => NotifyPropertyGet(() => IsBubbleVisible); private set => NotifyPropertySet(() => IsBubbleVisible, value); }

        public bool IsLoading { get => NotifyPropertyGet(() => IsLoading); private set => NotifyPropertySet(() => IsLoading, value); }

        public bool IsSupported { get => NotifyPropertyGet(() => IsSupported); private set => NotifyPropertySet(() => IsSupported, value); }

        /// <summary>
        /// Set to null when the assistant sends no context actions; otherwise it is rebuilt from
        /// scratch on each update.
        /// </summary>
        public ObservableCollection<ContextPromtVm> ContextPrompts
        {
            get => NotifyPropertyGet(() => ContextPrompts);
            private set => NotifyPropertySet(() => ContextPrompts, value);
        }

        public SmartAssistantStatus RobotStatus
        {
            get => NotifyPropertyGet(() => RobotStatus);
            set
            {
                // SpeakingStatus always receives the unmapped value, so it differs from
                // RobotStatus only in silent mode.
                SpeakingStatus = value;
                if (!_isSilentMode)
                {
                    NotifyPropertySet(() => RobotStatus, value);
                }
                else
                {
                    // Silent mode folds the idle and speaking states into SilenceMode, while
                    // Listening, Processing and Error still show. Example: with silent mode on,
                    // setting Speak stores SilenceMode here but Speak in SpeakingStatus.
                    if (value == SmartAssistantStatus.Standby || value == SmartAssistantStatus.Speak || value == SmartAssistantStatus.SilenceMode)
                    {
                        NotifyPropertySet(() => RobotStatus, SmartAssistantStatus.SilenceMode);
                    }
                    else
                    {
                        NotifyPropertySet(() => RobotStatus, value);
                    }
                }

                // An error hides the quick command panel whether or not silent mode is on.
                if (value == SmartAssistantStatus.Error)
                {
                    AreQuickCommandsVisible = false;
                }
            }
        }

        public SmartAssistantStatus SpeakingStatus
        {
            get => NotifyPropertyGet(() => SpeakingStatus);
            set => NotifyPropertySet(() => SpeakingStatus, value);
        }

        public bool IsSpeechInputSelected
        {
            get => NotifyPropertyGet(() => IsSpeechInputSelected);
            set => NotifyPropertySet(() => IsSpeechInputSelected, value);
        }

        public bool AreQuickCommandsVisible
        {
            get => NotifyPropertyGet(() => AreQuickCommandsVisible);
            set => NotifyPropertySet(() => AreQuickCommandsVisible, value);
        }

        public QuickCommandsPanelVm QuickCommandsPanelVm
        {
            get => NotifyPropertyGet(() => QuickCommandsPanelVm);
            private set => NotifyPropertySet(() => QuickCommandsPanelVm, value);
        }

        public string PersonContextFullName
        {
            get => NotifyPropertyGet(() => PersonContextFullName);
            private set => NotifyPropertySet(() => PersonContextFullName, value);
        }

        public bool AreMessagesLoading
        {
            get => NotifyPropertyGet(() => AreMessagesLoading);
            private set => NotifyPropertySet(() => AreMessagesLoading, value);
        }

        /// <summary>
        /// Uses a plain field and raises no change notification. Setting it to true also runs
        /// CancelSpeechRecognition, which stops any listening, clears the text box and asks the
        /// assistant for Standby. Setting it to false only blocks automatic listening after a
        /// reply.
        /// </summary>
        public bool IsSpeechInputAllowed
        {
            get => _isSpeechInputAllowed;
            set
            {
                _isSpeechInputAllowed = value;
                if (value)
                {
                    CancelSpeechRecognition();
                }
            }
        }

        public void OnResume()
        {
            _isAppInBackground = false;
        }

        public void OnSleep()
        {
            _isAppInBackground = true;
            // Not awaited, so stopping recognition and the Standby request finish in the
            // background while OnSleep goes on.
            CancelSpeechRecognition();
            // The one-time exemption set by a ShowCamera message is spent here: speech keeps going
            // for this sleep, and the flag is reset so the next sleep stops it.
            if (_isAssistantSpeakingCancellationAllowed)
            {
                _speechSynthesizer?.StopSpeakingAsync();
            }
            else
            {
                _isAssistantSpeakingCancellationAllowed = true;
            }
        }

        public void Destroy()
        {
            // A failure at any step is logged and skips the steps after it.
            try
            {
                // The speech services exist only after InitializeAsync built them, hence the null
                // checks.
                if (_speechRecognizer != null)
                {
                    _speechRecognizer.RecognitionCompleted -= OnSpeechRecognitionCompleted;
                    _speechRecognizer.Recognizing -= OnSpeechRecognizing;
                    _speechRecognizer.Dispose();
                }

                if (_speechSynthesizer != null)
                {
                    _speechSynthesizer.SpeakingCompleted -= OnAssistantSpeakingCompleted;
                    _speechSynthesizer.Dispose();
                }

                _smartAssistant.ContextActionsReceived -= OnContextActionsReceived;
                _smartAssistant.FaceContextChanged -= OnFaceContextChanged;
                _smartAssistant.AssistantStatusChanged -= OnAssistantStatusChanged;

                if (_messagesStorage != null)
                {
                    _messagesStorage.MessageAdded -= OnMessageReceived;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "7d21094d-bd3a-4410-b1e3-939aaf9e2dd3", "The error occurred while freeing smart assistant resources");
            }
        }

        /// <summary>
        /// Until this finishes, the speech services are null and no session is started. IsSupported
        /// stays false for demo servers and servers without assistant support, which get one
        /// assistant message instead of the history.
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                this.IsSupported = false;
                // The demo check comes first, so a demo server shows the demo message even when it
                // also lacks assistant support.
                if (_availableFeatures.IsDemoServer)
                {
                    Messages = new ObservableRangeCollection<BaseViewModel>();
                    var errorMessage = new MessageVm()
                    {
                        Author = MessageAuthor.Assistant,
                        Text = LocalizationResource.SmartAssistantIsNotSupportedForDemoServer,
                    };
                    Messages.Add(errorMessage);
                    ScrollUpdatingRequested?.Invoke(this, EventArgs.Empty);
                    return;
                }

                if (!_availableFeatures.IsSmartAssistantSupported)
                {
                    Messages = new ObservableRangeCollection<BaseViewModel>();
                    var errorMessage = new MessageVm()
                    {
                        Author = MessageAuthor.Assistant,
                        Text = LocalizationResource.ServerIsToOld,
                    };
                    Messages.Add(errorMessage);
                    ScrollUpdatingRequested?.Invoke(this, EventArgs.Empty);
                    return;
                }

                this.IsSupported = true;
                IsLoading = true;
                // The first page is reversed and put at the front of the list, the same way
                // LoadMessages later adds further pages above it.
                var messages = (await _messagesStorage.GetNextMessagesAsync()).Select(ConvertMessageToMessageVm).Reverse();
                Messages.InsertRange(0, messages);
                ScrollUpdatingRequested?.Invoke(null, null);
                // The connection is made before the key request, and that one key feeds both the
                // recognizer and the synthesizer.
                await _smartAssistant.ConnectAsync();

                try
                {
                    var sayCloudKey = await _smartAssistant.GetSpeechServicesKeyAsync();
                    _speechRecognizer = _speechServicesFactory.GetSpeechRecognizer(sayCloudKey);
                    _speechRecognizer.Recognizing += OnSpeechRecognizing;
                    _speechRecognizer.RecognitionCompleted += OnSpeechRecognitionCompleted;
                    _speechRecognizer.ErrorRecognitionConnecting += OnErrorRecognitionConnection;
                    _speechSynthesizer = _speechServicesFactory.GetSpeechSynthesizer(sayCloudKey);
                    _speechSynthesizer.SpeakingCompleted += OnAssistantSpeakingCompleted;
                }
                catch (Exception e)
                {
                    // Without the speech services the chat goes on by text.
                    _logger.LogError(e, "5b0f6c2e-8d43-4a71-9e2a-3c7d1f4b6a90", "Couldn't set up the speech services");
                }

                IsLoading = false;
                // Speech input counts as allowed only if the synthesizer was built. When this is
                // true, setting it also runs CancelSpeechRecognition.
                IsSpeechInputAllowed = _speechSynthesizer != null;
                // The session starts only after speech setup has finished or failed.
                await _smartAssistant.StartSessionAsync();
            }
            catch (Exception e)
            {
                // Any failure outside the speech setup lands here. Messages is kept non-null for
                // the view, loading ends, and the status goes straight to Error without passing
                // through the assistant.
                _logger.LogError(e, "382634D6-BB43-4379-A11E-58C8427DCE1C", "Couldn't process sql request");

                if (Messages == null)
                {
                    Messages = new ObservableRangeCollection<BaseViewModel>();
                }

                IsLoading = false;
                RobotStatus = SmartAssistantStatus.Error;
            }
        }

        /// <summary>
        /// Raised by the recognizer when it cannot connect. The status goes through the assistant,
        /// so AssistantStatusChanged is what updates RobotStatus.
        /// </summary>
        private void OnErrorRecognitionConnection()
        {
            _smartAssistant.ChangeStatus(SmartAssistantStatus.Error);
        }

        /// <summary>
        /// Fetches the next page of older history when the view asks. GetNextMessagesAsync takes no
        /// arguments, so the storage itself tracks which page comes next. Each page is reversed and
        /// inserted at index 0, so later pages land above earlier ones.
        /// </summary>
        private async void LoadMessages()
        {
            try
            {
                // Example: -1 before the first call lets it run; a page of 0 items stores 0, and
                // every later call returns here without touching AreMessagesLoading.
                if (_lastMessagesFromStorageCount == 0)
                {
                    return;
                }

                AreMessagesLoading = true;
                var messagesFromStorage = await _messagesStorage.GetNextMessagesAsync();
                _lastMessagesFromStorageCount = messagesFromStorage.Count();
                var messages = messagesFromStorage.Select(ConvertMessageToMessageVm).Reverse();
                Messages.InsertRange(0, messages);
                AreMessagesLoading = false;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "ef29b68f-0a0b-481d-b30c-3ea0cd52aa1e", "Load next messages portion from db error");
            }
        }

        /// <summary>
        /// Each MessageVm raises this when its image is opened. The image goes to the full screen
        /// page under the FullScreenImage key, and the navigation task is not awaited.
        /// </summary>
        private void OnOpeningPhotoFullScreen(object sender, MessageVm e)
        {
            var parameters = new NavigationParameters
            {
                { "FullScreenImage", e.AttachedImage },
            };
            _navigationService.NavigateAsync("SmartAssistantFullScreen", parameters);
        }

        private async void SelectQuickAction(object obj)
        {
            try
            {
                // A null item does nothing. An object of another type throws in the cast, and the
                // catch logs it.
                var quickCommandVm = (QuickCommandVm)obj;
                if (quickCommandVm == null)
                {
                    return;
                }

                // ShowAllCommands opens the quick command panel at category index 2 instead of
                // sending text. Any other action stops listening and sends the command's Text like
                // typed input.
                if (quickCommandVm.ActionType == ActionType.ShowAllCommands)
                {
                    SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_нажал все команды");
                    AreQuickCommandsVisible = true;
                    QuickCommandsPanelVm.SelectedCategoryIndex = 2;
                    return;
                }

                CancelSpeechRecognition();
                YandexMetricaReporter.ReportEvent("Ассистент_отправил быструю команду");
                await SendTextMessageAsync(quickCommandVm.Text);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "3e90ebd5-28c2-460e-bac2-916122e35c79", "The error occurred while sending quick command from dialog");
            }
        }

        /// <summary>
        /// Fire and forget: callers do not await it, so the stop, the cleared text box and the
        /// Standby request can land after the caller has moved on. Errors are only logged.
        /// </summary>
        private async void CancelSpeechRecognition()
        {
            try
            {
                if (_speechRecognizer != null)
                {
                    await _speechRecognizer.StopContinuousRecognitionAsync();
                }

                TextMessage = string.Empty;
                _smartAssistant?.ChangeStatus(SmartAssistantStatus.Standby);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "8b21702d-4843-410c-a989-4ef7c369d0a3", "Error occurred while cancelling speech recognition");
            }
        }

        /// <summary>
        /// Raised by the synthesizer when a reply has been spoken. OnMessageReceived also calls it
        /// directly when speaking is skipped.
        /// </summary>
        private void OnAssistantSpeakingCompleted(object sender, MessageVm lastVoicedMessage)
        {
            // If a new request was sent while the reply was being spoken, RobotStatus is
            // Processing and is not overwritten with Standby.
            if (RobotStatus != SmartAssistantStatus.Processing)
            {
                _smartAssistant.ChangeStatus(SmartAssistantStatus.Standby);
            }

            if (lastVoicedMessage == null)
            {
                return;
            }

            // Listening restarts on its own only for replies whose action was EnableMicrophone,
            // and only while speech input is allowed and the app is in the foreground.
            if (_isSpeechInputAllowed && lastVoicedMessage.NeedTurnOnSpeechRecognition && !_isAppInBackground)
            {
                StartPhraseRecognition();
            }
        }

        private async void OnSpeechRecognitionCompleted(string recognizedText)
        {
            try
            {
                // Only non-empty text is counted as a voice command. Empty text is still passed
                // on, and SendTextMessageAsync then only clears the box and asks for Standby.
                if (!string.IsNullOrEmpty(recognizedText))
                {
                    YandexMetricaReporter.ReportEvent("Ассистент_отправил голосовую команду");
                }

                await SendTextMessageAsync(recognizedText);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "a080a5ef-a4a1-4362-adc3-8e65f2105a32", "The error occurred while sending recognized phrase");
            }
        }

        private void OnSpeechRecognizing(string recognizedTextPart)
        {
            // Partial results replace the text box on the main thread for the binding. The scroll
            // request is raised right away, outside that dispatch.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                TextMessage = recognizedTextPart;
            });
            ScrollUpdatingRequested?.Invoke(null, null);
        }

        /// <summary>
        /// The menu is built anew each time. The help entry appears only when the status is not
        /// Error, followed by clear history and the sound toggle. The sound entry offers the
        /// opposite of the current mode; in silent mode it offers SoundOn. A dismissed sheet
        /// returns null and nothing runs.
        /// </summary>
        private async void ShowChatMenuAsync()
        {
            try
            {
                IsBubbleVisible = false;
                SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_открыл меню с тремя точками");
                var items = new List<ContextMenuItem>();
                if (RobotStatus != SmartAssistantStatus.Error)
                {
                    var somethingItem = new ContextMenuItem()
                    {
                        Text = LocalizationResource.WhatCanYouDo,
                        Icon = ImageSource.FromFile("icon_start_commands18px"),
                        IsRedirecting = true,
                        ContextMenuAction = ContextMenuAction.GoToHelp,
                    };
                    items.Insert(0, somethingItem);
                }

                var clearHistortyItem = new ContextMenuItem()
                {
                    Text = LocalizationResource.ClearMessagesHistory,
                    Icon = ImageSource.FromFile("icon_basket18px"),
                    IsRedirecting = false,
                    ContextMenuAction = ContextMenuAction.ClearHistory,
                };

                var soundOnOffItem = new ContextMenuItem()
                {
                    Text = _isSilentMode ? LocalizationResource.SoundOn : LocalizationResource.TurnOffTheSound,
                    Icon = _isSilentMode ? ImageSource.FromFile("icon_sound18px") : ImageSource.FromFile("icon_volume_no18px"),
                    IsRedirecting = false,
                    ContextMenuAction = ContextMenuAction.SoundOnOff,
                };

                items.Add(clearHistortyItem);
                items.Add(soundOnOffItem);
                var menuItem = await _customDialogService.ShowActionSheetDialogAsync(items);
                if (menuItem != null)
                {
                    await ExecuteMenuActionAsync((ContextMenuItem)menuItem);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "CB3F4D67-5F6F-4388-A25C-C587591EF267", "Couldn't show chat menu or select action");
            }
        }

        /// <summary>
        /// Runs the chat menu entry picked in the view's menu cover; the parameter is the entry
        /// itself, as the menu was built from it.
        /// </summary>
        private async void ProcessChatMenu(object menuItem)
        {
            try
            {
                // The cast throws for anything other than a ContextMenuItem, and the catch logs
                // it.
                await ExecuteMenuActionAsync((ContextMenuItem)menuItem);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "5E2B8C41-7A93-4D06-B1F8-3C9A6E2D7F15", "Couldn't execute chat menu action");
            }
        }

        private async Task ExecuteMenuActionAsync(ContextMenuItem item)
        {
            switch (item.ContextMenuAction)
            {
                // GoToHelp opens the quick command panel at category index 3, the same index
                // SelectContextSkill uses for ShowHelp.
                case ContextMenuAction.GoToHelp:
                    AreQuickCommandsVisible = true;
                    QuickCommandsPanelVm.SelectedCategoryIndex = 3;
                    SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_переход к справке из меню");
                    break;
                case ContextMenuAction.ClearHistory:
                    // The storage is cleared before the list is replaced, so if ClearAsync throws,
                    // the shown history stays in place and the exception reaches the caller's
                    // catch.
                    await _messagesStorage.ClearAsync();
                    Messages = new ObservableRangeCollection<BaseViewModel>();
                    YandexMetricaReporter.ReportEvent("Ассистент_очистил историю");
                    break;
                case ContextMenuAction.SoundOnOff:
                    // The new mode is saved to settings at once, so the next chat reads the same
                    // mode in its constructor.
                    _isSilentMode = !_isSilentMode;
                    var settings = _appSettingsManager.GetSettings();
                    settings.IsSilentMode = _isSilentMode;
                    _appSettingsManager.SaveSettings(settings);
                    var attributes = new Dictionary<string, string>
                    {
                        { "isSilenceMode", _isSilentMode.ToString() },
                    };
                    YandexMetricaReporter.ReportEvent("Ассистент_сменил тихий режим", attributes);
                    // While the status is Error, only the saved mode changes. Otherwise the
                    // assistant status becomes SilenceMode or Standby and returns through
                    // OnAssistantStatusChanged, where the RobotStatus setter maps it.
                    if (RobotStatus != SmartAssistantStatus.Error)
                    {
                        var status = _isSilentMode ? SmartAssistantStatus.SilenceMode : SmartAssistantStatus.Standby;
                        _smartAssistant.ChangeStatus(status);
                    }

                    break;
            }
        }

        /// <summary>
        /// Status changes raised by the assistant end here. Standby also stops any listening, and
        /// RobotStatus is set on the main thread so the bindings update there.
        /// </summary>
        private async void OnAssistantStatusChanged(object sender, SmartAssistantStatus status)
        {
            try
            {
                if (status == SmartAssistantStatus.Standby && _speechRecognizer != null)
                {
                    await _speechRecognizer.StopContinuousRecognitionAsync();
                }

                await MainThread.InvokeOnMainThreadAsync(() => { return RobotStatus = status; });
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "f1415d30-f07c-41bb-9bad-e9bf0944b56d", "Changing assistant status error");
            }
        }

        /// <summary>
        /// This only sends the request to the assistant. PersonContextFullName changes only when
        /// FaceContextChanged is raised.
        /// </summary>
        private async void ResetPersonContext()
        {
            try
            {
                await _smartAssistant.ResetFaceContextAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "f55dd04b-51ac-4258-8278-1cef9e2d668d", "The error occurred while reset person context");
            }
        }

        private void OnFaceContextChanged(object sender, string personFullName)
        {
            // The name and the scroll request are both handled on the main thread, in that order.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                PersonContextFullName = personFullName;
                ScrollUpdatingRequested?.Invoke(null, null);
            });
        }

        private void OnContextActionsReceived(object sender, IEnumerable<CardAction> contextActions)
        {
            // Null clears the prompts. Otherwise each CardAction becomes a ContextPromtVm in a new
            // collection, in the order received.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (contextActions == null)
                {
                    ContextPrompts = null;
                }
                else
                {
                    ContextPrompts = new ObservableCollection<ContextPromtVm>();
                    foreach (var contextAction in contextActions)
                    {
                        ContextPrompts.Add(new ContextPromtVm(contextAction));
                    }
                }
            });
            ScrollUpdatingRequested?.Invoke(null, null);
        }

        /// <summary>
        /// Bound to the send button. It hides the quick command panel and sends whatever
        /// TextMessage holds; an empty box leads only to a Standby request.
        /// </summary>
        private async void SendTextMessageAsync()
        {
            try
            {
                AreQuickCommandsVisible = false;
                YandexMetricaReporter.ReportEvent("Ассистент_отправил команду с клавиатуры");
                await SendTextMessageAsync(TextMessage);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "0D623330-6B9F-4FBC-A807-69AD7E03355B", "Error while trying to send text message");
            }
        }

        /// <summary>
        /// Takes the same path as a quick command picked in a message, but also closes the panel
        /// the command came from.
        /// </summary>
        private async void OnQuickCommandSelected(object sender, string quickCommandPhrase)
        {
            try
            {
                CancelSpeechRecognition();
                AreQuickCommandsVisible = false;
                SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_отправил быструю команду");
                await SendTextMessageAsync(quickCommandPhrase);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "4304dd9d-2f8a-4f04-8e65-129a4ab5b904", "Couldn't send quick command");
            }
        }

        private async void SwitchToKeyboardInput()
        {
            try
            {
                // Listening stops first, so recognition results no longer overwrite TextMessage
                // once the keyboard input is shown.
                await _speechRecognizer.StopContinuousRecognitionAsync();
                IsBubbleVisible = false;
                TextMessage = string.Empty;
                IsSpeechInputSelected = false;
                AreQuickCommandsVisible = false;
                ScrollUpdatingRequested?.Invoke(null, null);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "5E333672-F97A-4BF7-9F4E-949E551E0D6C", "Couldn't switch to keyboard");
            }
        }

        /// <summary>
        /// Only the input mode changes here. Listening starts later through
        /// StartPhraseRecognitionCommand, which checks IsSpeechInputSelected.
        /// </summary>
        private void SwitchToSpeechInput()
        {
            IsSpeechInputSelected = true;
            AreQuickCommandsVisible = false;
        }

        private void ShowQuickCommands()
        {
            CancelSpeechRecognition();
            IsBubbleVisible = false;
            // Toggles the panel, so a second call hides it again. Listening is cancelled on each
            // call.
            AreQuickCommandsVisible = !AreQuickCommandsVisible;
            SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_открыл раздел помощи");
        }

        private async void StopListeningAssistant()
        {
            try
            {
                SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_прервал сообщение ассистента");
                // Standby is requested before the synthesizer is stopped. Failures in either step
                // are logged.
                _smartAssistant.ChangeStatus(SmartAssistantStatus.Standby);
                await _speechSynthesizer.StopSpeakingAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "02f5a706-26ab-44a2-8c04-775101e81215", "The error occurred while stopping speaking of SA");
            }
        }

        private void StopProcessing()
        {
            // Sets only the view's status. The assistant is not told, and no request to it is
            // cancelled here.
            RobotStatus = SmartAssistantStatus.Standby;
            SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_прервал обработку запроса (крестик)");
        }

        private async void StopSpeaking()
        {
            try
            {
                // Ends the user's dictation: recognition stops, then the partial text now in the
                // box is sent. Standby is set first, and SendTextMessageAsync moves on to
                // Processing when that text is non-empty.
                SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_закончил ввод (нажав на квадрат)");
                await _speechRecognizer.StopContinuousRecognitionAsync();
                if (!string.IsNullOrEmpty(TextMessage))
                {
                    YandexMetricaReporter.ReportEvent("Ассистент_отправил голосовую команду");
                }

                _smartAssistant.ChangeStatus(SmartAssistantStatus.Standby);
                await SendTextMessageAsync(TextMessage);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "06392da8-5e7f-4fbb-849e-f787a66d6dd7", "The error occurred while stopping speech recognition");
            }
        }

        private async void StartPhraseRecognition()
        {
            IsBubbleVisible = false;
            try
            {
                // Does nothing in keyboard mode.
                if (IsSpeechInputSelected == false)
                {
                    return;
                }

                SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_инициировал ввод с микрофона");
                AreQuickCommandsVisible = false;
                var speechRecognitionSuccessfully = await _speechRecognizer.StartContinuousRecognitionAsync();
                // The status changes to Listening only when the recognizer reports a successful
                // start; on false it is left as it was.
                if (!speechRecognitionSuccessfully)
                {
                    return;
                }

                _smartAssistant.ChangeStatus(SmartAssistantStatus.Listening);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "4ea5db5b-a170-454f-9760-6f09436ec3ca", "Starting speech input error");
            }
        }

        private async void OnMessageReceived(object sender, Message message)
        {
            try
            {
                // All the work runs on the main thread because it changes bound collections and
                // properties. Errors from inside are logged by the catch below.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Once a ShowCamera message clears the flag, later messages cannot set it
                    // back; only OnSleep does.
                    if (_isAssistantSpeakingCancellationAllowed)
                    {
                        _isAssistantSpeakingCancellationAllowed = !IsChannelShowingMessage(message);
                    }

                    var messageVm = ConvertMessageToMessageVm(message);
                    Messages.Add(messageVm);
                    ScrollUpdatingRequested?.Invoke(this, EventArgs.Empty);

                    // User messages are only shown. Assistant messages go on to be spoken or
                    // skipped.
                    if (message.Author == MessageAuthor.User)
                    {
                        return;
                    }

                    // Listening stops and the box clears before the status turns to Speak. Once
                    // speaking ends, the synthesizer's SpeakingCompleted runs
                    // OnAssistantSpeakingCompleted.
                    if (_isSilentMode == false && !_isAppInBackground)
                    {
                        await _speechRecognizer.StopContinuousRecognitionAsync();
                        TextMessage = string.Empty;
                        _smartAssistant.ChangeStatus(SmartAssistantStatus.Speak);
                        await _speechSynthesizer.SpeakMessageAsync(messageVm);
                    }
                    else
                    {
                        // When silent or in the background, the reply counts as spoken at once, so
                        // the EnableMicrophone check still runs before Standby is requested. In
                        // the background that check does not restart listening.
                        OnAssistantSpeakingCompleted(null, messageVm);
                        _smartAssistant.ChangeStatus(SmartAssistantStatus.Standby);
                    }
                });
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "3735aa35-b2ab-4fd2-9435-711b918c0eef", "The error occurred while processing received message");
            }
        }

        private bool IsChannelShowingMessage(Message message)
        {
            // A message with no action gives false.
            return message.Action?.Type == ActionType.ShowCamera;
        }

        private void HideSmartAssistantChat()
        {
            // Back arrow: with the quick command panel open, the first press only closes it, and
            // the next press raises SmartAssistantChatHiding.
            IsBubbleVisible = false;
            if (AreQuickCommandsVisible)
            {
                SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_выход из панели по стрелочке");
                AreQuickCommandsVisible = false;
                return;
            }

            SmartAssistantChatHiding?.Invoke(this, EventArgs.Empty);
            SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_выход по стрелке в углу");
        }

        private async void SelectContextSkill(object obj)
        {
            try
            {
                CancelSpeechRecognition();
                IsBubbleVisible = false;
                // There is no null check after the cast, so a null item ends in the catch and is
                // logged. ShowHelp opens the panel at category index 3; any other prompt sends its
                // TextMessage.
                var contextSkillItem = (ContextPromtVm)obj;
                if (contextSkillItem.ActionType == ActionType.ShowHelp)
                {
                    SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_нажал все команды");
                    AreQuickCommandsVisible = true;
                    QuickCommandsPanelVm.SelectedCategoryIndex = 3;
                    return;
                }
                SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_отправил команду-подсказку");
                await SendTextMessageAsync(contextSkillItem.TextMessage);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "C6EC2672-5C00-4693-802E-5879BF5708F4", "Couldn't send message with context skill");
            }
        }

        /// <summary>
        /// Shared send path for typed, spoken, quick and context text. The box is cleared first in
        /// every case, and empty or null text only asks for Standby. Otherwise the status becomes
        /// Processing, any reply being spoken stops, and the text goes to the assistant. Exceptions
        /// reach the callers' catch blocks.
        /// </summary>
        private async Task SendTextMessageAsync(string textMessage)
        {
            TextMessage = string.Empty;
            ScrollUpdatingRequested?.Invoke(null, null);

            if (string.IsNullOrEmpty(textMessage))
            {
                _smartAssistant.ChangeStatus(SmartAssistantStatus.Standby);
                return;
            }

            _smartAssistant.ChangeStatus(SmartAssistantStatus.Processing);
            await _speechSynthesizer.StopSpeakingAsync();
            await _smartAssistant.SendTextMessageAsync(textMessage);
        }

        /// <summary>
        /// Builds the view model for one stored message. The first JPEG attachment becomes the
        /// image, an EnableMicrophone action sets NeedTurnOnSpeechRecognition, and quick actions
        /// become QuickCommandVm items, or null when the message has none. Each view model is
        /// hooked to OnOpeningPhotoFullScreen.
        /// </summary>
        private MessageVm ConvertMessageToMessageVm(Message message)
        {
            var messageVm = new MessageVm()
            {
                Text = message.Text,
                Author = message.Author,
                AttachedImage = FindAttachedImageOrNull(message.Attachments),
                NeedTurnOnSpeechRecognition = message.Action?.Type == ActionType.EnableMicrophone,
                QuickCommands = message.QuickActions?.Select(q => new QuickCommandVm()
                {
                    Text = q.Text,
                    ActionType = q.Type,
                    QuickCommandIcon = q.ThumbnailUrl,
                }).ToObservableCollection(),
            };
            messageVm.OpeningPhotoFullScreen += OnOpeningPhotoFullScreen;
            return messageVm;
        }

        private ImageSource FindAttachedImageOrNull(IEnumerable<Attachment> attachments)
        {
            // Takes the first attachment that is a JPEG in either form, and any later JPEGs are
            // ignored. Content that does not match its declared form gives null.
            var jpegAttachment = attachments?.FirstOrDefault(a => a.ContentType == AttachmentType.JpegBase64 || a.ContentType == AttachmentType.JpegBytes);
            if (jpegAttachment == null)
            {
                return null;
            }

            if (jpegAttachment.ContentType == AttachmentType.JpegBytes)
            {
                if (jpegAttachment.Content is byte[] jpegBytes)
                {
                    // The stream factory captures the array, so each stream request gets a fresh
                    // MemoryStream over the same bytes.
                    return ImageSource.FromStream(() => new MemoryStream(jpegBytes));
                }

                return null;
            }

            if (!(jpegAttachment.Content is string base64Image))
            {
                return null;
            }

            try
            {
                // Bad base64 throws, the error is logged, and the message then shows without an
                // image.
                var imageBytes = Convert.FromBase64String(base64Image);
                return ImageSource.FromStream(() => new MemoryStream(imageBytes));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "70f1fafb-010f-4e45-a419-b0d856dfa21e", "Incorrect base64 format of attached image");
                return null;
            }
        }

        /// <summary>
        /// Adds the chosen action to the service's menu item, so the selection returned by the
        /// dialog or the view can be cast back and dispatched in ExecuteMenuActionAsync.
        /// </summary>
        private class ContextMenuItem : Core.Helpers.Services.MenuItem
        {
            public ContextMenuAction ContextMenuAction { get; set; }
        }

        private enum ContextMenuAction
        {
            ClearHistory,
            SoundOnOff,
            GoToHelp,
        }
    }
}
