/*
 * Backs an onboarding slide carousel with a list of image names, a current position and two
 * commands. The constructor reads the language setting and the app brand and picks the image list
 * once. ShowNextCommand advances IndicatorPosition, and each set of that property recomputes
 * IsLastSlide. OkCommand leaves onboarding by navigating to the servers management page and logs
 * any navigation failure.
 */
using Core.Helpers.Helpers;
using Core.Helpers.Logging;
using Core.Helpers.Rebranding;
using Core.Helpers.Settings;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Onboarding
{
    public class OnboardingVm : BaseViewModel
    {
        private readonly ILogger _logger;
        private readonly INavigationService _navigationService;

        public OnboardingVm(INavigationService navigationService, ILogger logger, IAppSettingsManager appSettingsManager, Core.Helpers.AppEnvironment.IEnvironmentService environmentService)
        {
            _navigationService = navigationService;
            _logger = logger;

            // Both commands exist before the images are chosen, but neither runs until the view
            // invokes it.
            OkCommand = new Command(Close);
            ShowNextCommand = new Command(ShowNext);

            var language = appSettingsManager.GetSettings().Language;
            var brand = environmentService.BrandInfo.Brand;
            // The list is fixed at construction; nothing later in this class reassigns it.
            InitializeOnboardingImages(language, brand);
        }

        public bool IsLastSlide
        {
            get => NotifyPropertyGet(() => IsLastSlide);
            set => NotifyPropertySet(() => IsLastSlide, value);
        }

        public List<string> OnboardingImages
        {
            get => NotifyPropertyGet(() => OnboardingImages);
            set => NotifyPropertySet(() => OnboardingImages, value);
        }

        public int IndicatorPosition
        {
            get => NotifyPropertyGet(() => IndicatorPosition);
            set
            {
                // IsLastSlide reads IndicatorPosition back through its getter, so the new value
                // has to be stored first.
                NotifyPropertySet(() => IndicatorPosition, value);
                // Recomputed on every set; stays false while OnboardingImages is unset.
                // With four images, position 3 marks the last slide.
                IsLastSlide = OnboardingImages != null && IndicatorPosition == OnboardingImages.Count - 1;
            }
        }

        public ICommand ShowNextCommand { get; }
        public ICommand OkCommand { get; }

        private void InitializeOnboardingImages(Language language, Brand brand)
        {
            // Languages other than Ru and En match no case, so no list is assigned, ShowNext does
            // nothing and IsLastSlide stays false.
            switch (language)
            {
                case Language.Ru:
                    OnboardingImages = new List<string>
                    {
                        "onboarding1_mc_ru",
                        "onboarding2_mc_ru",
                        "onboarding3_mc_ru",
                        "onboarding4_mc_ru",
                    };
                    break;
                case Language.En:
                    // English gets images only for these two brands; other brands end up with no
                    // list, as with unmatched languages.
                    if (brand == Brand.LornelioMobileClient || brand == Brand.Lornelio)
                    {
                        OnboardingImages = new List<string>
                        {
                            "onboarding1_en",
                            "onboarding2_en",
                            "onboarding3_en",
                            "onboarding4_en",
                        };
                    }
                    break;
            }
        }

        private void ShowNext()
        {
            // The bound is Count - 1, so with four images the position stops at 3, the last index;
            // without images it stays put.
            if (OnboardingImages != null && IndicatorPosition < OnboardingImages.Count - 1)
            {
                // The increment goes through the setter, so IsLastSlide is refreshed on every
                // step.
                IndicatorPosition++;
            }
        }

        /// <summary>
        /// Command takes a plain action, so this is async void; an exception escaping it would not
        /// reach any caller, which is why navigation failures are caught and logged here.
        /// </summary>
        private async void Close()
        {
            try
            {
                // The target page receives IsNavigatedFromSettingsPage as false.
                var navigationParameters = new NavigationParameters
                {
                    { "IsNavigatedFromSettingsPage", false }
                };
                await _navigationService.NavigateAsync($"ServersManagementPage", navigationParameters);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "05a6953c-8387-48aa-8bef-0a011ba20517", "error close onboarding");
            }
        }
    }
}
