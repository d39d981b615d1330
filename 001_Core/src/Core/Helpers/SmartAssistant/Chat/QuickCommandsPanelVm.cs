/*
 * Builds the quick command lists for an assistant chat panel and turns a tapped command into a
 * chat phrase. Navigation commands are always built, while face commands are built only when the
 * faces flag given to the constructor is on. The combined list puts the face commands first. Every
 * item shares SelectQuickPhraseCommand, which reports the item's analytics event and raises
 * QuickCommandSelected with the item's localized text. The lists are rebuilt on each language
 * change, and Destroy must be called to unsubscribe from the LocalizationManager singleton.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Core.Helpers.GUI;
using Core.Helpers.Localization;
using Xamarin.Forms;

namespace Core.Helpers.SmartAssistant.Chat
{
	public class QuickCommandsPanelVm : BaseViewModel, Prism.Navigation.IDestructible
	{
		public QuickCommandsPanelVm(AvailableFeatures availableFeatures)
		{
			// This must be set before UpdateQuickCommands runs, because it decides whether face
			// commands are built; the flag is read only here, so later changes in
			// availableFeatures are not seen.
			AreFacesFeaturesEnabled = availableFeatures.AreFacesFeaturesEnabled;

			// This goes through the guarded setter, so an analytics report is sent only if the
			// stored value is not already 0.
			SelectedCategoryIndex = 0;

			// This must be created before UpdateQuickCommands, because each item copies the
			// reference the getter returns at build time into its QuickCommand.
			SelectQuickPhraseCommand = new Command(SelectQuickPhrase);

			// The singleton holds this handler, and so this instance, until Destroy removes it.
			LocalizationManager.Instance.LanguageChanged += OnLanguageChanged;

			UpdateQuickCommands();
		}

		/// <summary>
		/// The argument is the item's Text, the phrase in the current language, not the item
		/// itself.
		/// </summary>
		public event EventHandler<string> QuickCommandSelected; 

		/// <summary>
		/// Height of the panel, which the chat view adds to its own, in layout units like the height
		/// it is added to. Set by whatever lays the panel out; 0 until then.
		/// </summary>
		public static double PanelHeightInPixels { get; set; }

		public ICommand SelectQuickPhraseCommand
		{
			get => NotifyPropertyGet(() => SelectQuickPhraseCommand);
			private set => NotifyPropertySet(() => SelectQuickPhraseCommand, value);
		}

		public int SelectedCategoryIndex
		{
			get => NotifyPropertyGet(() => SelectedCategoryIndex);
			set
			{
				// Re-selecting the current category returns here, so no duplicate report is sent.
				if (SelectedCategoryIndex == value) return;
				NotifyPropertySet(() => SelectedCategoryIndex, value);
				// This runs after the new value is stored.
				SendYandexMetricaReport(value);
			}
		}

		/// <summary>
		/// Face items come first, then navigation items; each update assigns a new list.
		/// </summary>
		public IEnumerable<QuickCommandVm> AllQuickCommands
		{
			get => NotifyPropertyGet(() => AllQuickCommands);
			private set => NotifyPropertySet(() => AllQuickCommands, value);
		}

		public IEnumerable<QuickCommandVm> NavigationQuickCommands
		{
			get => NotifyPropertyGet(() => NavigationQuickCommands);
			private set => NotifyPropertySet(() => NavigationQuickCommands, value);
		}

		/// <summary>
		/// This is assigned only when faces features are enabled and otherwise stays at its initial
		/// value.
		/// </summary>
		public IEnumerable<QuickCommandVm> FacesQuickCommands
		{
			get => NotifyPropertyGet(() => FacesQuickCommands);
			private set => NotifyPropertySet(() => FacesQuickCommands, value);
		}

		public bool AreFacesFeaturesEnabled
		{
			get => NotifyPropertyGet(() => AreFacesFeaturesEnabled);
			private set => NotifyPropertySet(() => AreFacesFeaturesEnabled, value);
		}

		public void Destroy()
		{
			LocalizationManager.Instance.LanguageChanged -= OnLanguageChanged;
		}

		private List<QuickCommandVm> GetNavigationCommands()
		{
			// New items are created on each call, so their texts and descriptions are read from
			// LocalizationResource in the current language.
			return new List<QuickCommandVm>
			{
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.Channel,
					Text = LocalizationResource.ShowCameraQuickCommand,
					Description = LocalizationResource.OpenChannelCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал покажи камеру",
					QuickCommand = SelectQuickPhraseCommand
				},
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.Views,
					Text = LocalizationResource.ShowViewQuickCommand,
					Description = LocalizationResource.ShowViewCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал покажи вид",
					QuickCommand = SelectQuickPhraseCommand
				},
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.Home,
					Text = LocalizationResource.ReportAboutSystemQuickCommand,
					Description = LocalizationResource.SystemReportCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал отчет",
					QuickCommand = SelectQuickPhraseCommand
				},
			};
		}

		private List<QuickCommandVm> GetFacesCommands()
		{
			return new List<QuickCommandVm>
			{
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.Notification,
					Text = LocalizationResource.NotifyWhenPersonDetectedQuickCommand,
					Description = LocalizationResource.NotifyWhenPersonDetectedCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал уведоми когда придет",
					QuickCommand = SelectQuickPhraseCommand
				},
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.Clock,
					Text = LocalizationResource.FindLastPersonDetectionOfDayQuickCommand,
					Description = LocalizationResource.FindLastPersonDetectionOfDayCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал последнее появление",
					QuickCommand = SelectQuickPhraseCommand
				},
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.Clock,
					Text = LocalizationResource.FindFirstPersonDetectionOfDayQuickCommand,
					Description = LocalizationResource.FindFirstPersonDetectionOfDayCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал когда пришел",
					QuickCommand = SelectQuickPhraseCommand
				},
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.CheckAll,
					Text = LocalizationResource.FindPersonInArchiveQuickCommand,
					Description = LocalizationResource.FindPersonInArchiveCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал найди все появления",
					QuickCommand = SelectQuickPhraseCommand
				},
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.User,
					Text = LocalizationResource.AddPersonToFacesDataBaseQuickCommand,
					Description = LocalizationResource.AddPersonToFacesDataBaseCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал добавь в базу",
					QuickCommand = SelectQuickPhraseCommand
				},
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.Report,
					Text = LocalizationResource.ShowPersonInformationQuickCommand,
					Description = LocalizationResource.ShowPersonInformationCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал открой досье",
					QuickCommand = SelectQuickPhraseCommand
				},
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.Home,
					Text = LocalizationResource.AddPersonToGroupQuickCommand,
					Description = LocalizationResource.AddPersonToGroupCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал добавь в группу",
					QuickCommand = SelectQuickPhraseCommand
				},
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.Home,
					Text = LocalizationResource.RemovePersonFromGroupQuickCommand,
					Description = LocalizationResource.RemovePersonFromGroupCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал удали из группы",
					QuickCommand = SelectQuickPhraseCommand
				},
				new QuickCommandVm
				{
					QuickCommandIconType = QuickCommandIconType.User,
					Text = LocalizationResource.RemovePersonFromFacesDataBaseQuickCommand,
					Description = LocalizationResource.RemovePersonFromFacesDataBaseCommandDescription,
					YandexMetricaCommand = "Ассистент_нажал удали из базы",
					QuickCommand = SelectQuickPhraseCommand
				},
			};
		}

		/// <summary>
		/// Only indices 0 to 3 map to an event name; any other value, such as 4 or -1, sends
		/// nothing.
		/// </summary>
		private void SendYandexMetricaReport(int value)
		{
			switch (value)
			{
				case 0:
					SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_открыл раздел навигатор");
					break;
				case 1:
					SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_открыл раздел лица");
					break;
				case 2:
					SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_открыл раздел все");
					break;
				case 3:
					SharedLogic.YandexMetricaReporter.ReportEvent("Ассистент_открыл раздел справка");
					break;				
			}
		}

		/// <summary>
		/// The language argument is not used, because the rebuild reads the current language from
		/// LocalizationResource.
		/// </summary>
		private void OnLanguageChanged(object sender, Helpers.Language language)
		{
			UpdateQuickCommands();
		}

		private void SelectQuickPhrase(object obj)
		{
			// The parameter must be a QuickCommandVm or null; any other type throws
			// InvalidCastException here.
			QuickCommandVm quickCommand = (QuickCommandVm)obj;

			// A null parameter does nothing and sends no report.
			if (quickCommand == null) return;

			SharedLogic.YandexMetricaReporter.ReportEvent(quickCommand.YandexMetricaCommand);

			// Without subscribers, only the analytics event above is sent.
			QuickCommandSelected?.Invoke(this, quickCommand.Text);
		}

		/// <summary>
		/// With faces enabled this yields 9 face items plus 3 navigation items, 12 in all; with
		/// faces disabled it yields only the 3 navigation items.
		/// </summary>
		private void UpdateQuickCommands()
		{
			List<QuickCommandVm> all = new List<QuickCommandVm>();

			if (AreFacesFeaturesEnabled)
			{
				FacesQuickCommands = GetFacesCommands();
				all.AddRange(FacesQuickCommands);
			}

			NavigationQuickCommands = GetNavigationCommands();
			all.AddRange(NavigationQuickCommands);

			AllQuickCommands = all;
		}
	}
}
