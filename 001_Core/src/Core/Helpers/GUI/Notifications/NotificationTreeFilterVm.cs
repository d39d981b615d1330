/*
 * View model for a page where the user picks the cameras or systems that filter the notification
 * list. Initialize must run first: it reads all notifications and a tree filter from the
 * navigation parameters, builds the selectable tree, and sets the title from the filter type.
 * Saving writes the tree back into that same filter object and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Core.Helpers.GUI.TreesAndSearch;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.PushNotification;
using Prism.Navigation;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Notifications
{
	public class NotificationTreeFilterVm : BaseViewModel, IInitialize
	{
		public const string TreeFilterParamName = "TreeFilter";
		public const string AllItemsParamName = "AllItems";
		/// <summary>
		/// Key for the FilterContextMenuAction that selects the title.
		/// </summary>
		public const string FilterTypeParamName = "_filterType";

		private readonly ILogger _logger;
		private readonly INavigationService _navigationService;

		private FilterContextMenuAction _filterType;

		private ITreeFilter<INotificationMessage> _treeFilter;

		public NotificationTreeFilterVm(INavigationService navigationService, ILogger logger)
		{
			_navigationService = navigationService;
			_logger = logger;

			SaveFilterCommand = new Command(SaveFilter);
		}

		public ICommand SaveFilterCommand { get; }

		public List<TreeNodeVm> Items
		{
			get => NotifyPropertyGet(() => Items);
			set => NotifyPropertySet(() => Items, value);
		}

		public string TitleText
		{
			get => NotifyPropertyGet(() => TitleText);
			set => NotifyPropertySet(() => TitleText, value);
		}

		public void Initialize(INavigationParameters parameters)
		{
			var notifications = parameters.GetValue<IEnumerable<INotificationMessage>>(AllItemsParamName);
			_treeFilter = parameters.GetValue<ITreeFilter<INotificationMessage>>(TreeFilterParamName);
			Items = _treeFilter.GetFilterTree(notifications);

			_filterType = parameters.GetValue<FilterContextMenuAction>(FilterTypeParamName);
			// Any other filter type leaves TitleText unset.
			switch (_filterType)
			{
				case FilterContextMenuAction.FilterCameras:
					TitleText = LocalizationResource.FilterChooseCamera;
					break;
				case FilterContextMenuAction.FilterServers:
					TitleText = LocalizationResource.FilterChooseSystem;
					break;
			}
		}

		/// <summary>
		/// Declared async void so it can back a Command, which means exceptions would not reach the
		/// caller; they are caught and logged here.
		/// </summary>
		private async void SaveFilter()
		{
			try
			{
				// The filter receives the same Items list that the page binds to.
				_treeFilter.SetNewFilter(Items);
				await _navigationService.GoBackAsync();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "57b8afee-0c43-4ee0-bab6-19838f0ba3ce", "Fail save filter and navigate back", false);
			}
		}
	}
}
