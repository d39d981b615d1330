/*
 * Shows one image full screen: the navigating page passes an ImageSource in the navigation
 * parameters, Initialize copies it into the bindable property, and the swipe-down command
 * navigates back, logging any failure instead of throwing.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;
using Core.Helpers.GUI;
using Core.Helpers.Logging;

namespace Core.Helpers.SmartAssistant.Chat
{
    public class SmartAssistantFullScreenVm : BaseViewModel, IInitialize
    {
        /// <summary>
        /// Key under which the caller must put the ImageSource; Initialize reads it by this name.
        /// </summary>
        public const string FullScreenImageParamName = "FullScreenImage";

        private readonly INavigationService _navigationService;
        private readonly ILogger _logger;

        public SmartAssistantFullScreenVm(INavigationService navigationService, ILogger logger)
        {
            _navigationService = navigationService;
            _logger = logger;
            SwipeDownCommand = new Command(CloseAsync);
        }

        public ImageSource FullSceenImage
        {
            get => NotifyPropertyGet(() => FullSceenImage);
            set => NotifyPropertySet(() => FullSceenImage, value);
        }

        public Command SwipeDownCommand { get; }

        public void Initialize(INavigationParameters parameters)
        {
            var fullSceenimage = parameters.GetValue<ImageSource>(FullScreenImageParamName);
            FullSceenImage = fullSceenimage;
        }

        /// <summary>
        /// The method is async void to fit Command's Action, so the catch keeps a failed
        /// GoBackAsync from escaping where no caller awaits it.
        /// </summary>
        private async void CloseAsync(object obj)
        {
            try
            {
                await _navigationService.GoBackAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "d14b2d36-0000-4a16-1111-5eac89079790",
                    "error while close smart assistant full screen", false);
            }
        }
    }
}
