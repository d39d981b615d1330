/*
 * Hosts the main tab content with a chat panel that lives in a bottom sheet and slides up from
 * below. A two-way bindable bool opens or closes the sheet through fade and slide animations, and
 * the binding keeps it in step with a property of the same name on the binding context. A pan
 * gesture lets the user drag the sheet and decides on release whether it opens or closes. On first
 * appearance and on every size change, a closed sheet is snapped off-screen with a zero-length
 * animation so it sits at the current height.
 */
using Core.Helpers.GUI.CommonViews;
using Core.Helpers.GUI.SearchTab;
using Core.Helpers.GUI.VideoMonitoring;
using Core.Helpers.Logging;
using Core.Helpers.SmartAssistant.Chat;
using Sharpnado.Presentation.Forms.CustomViews.Tabs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabbedPage : BaseContentPage
    {
        /// <summary>
        /// Attached, defaults to false and binds two-way; each change runs the show or hide
        /// animation through OnSmartAssistantChatVisibilityChanged.
        /// </summary>
        public static readonly BindableProperty IsSmartAssistantChatVisibleProperty =
            BindableProperty.CreateAttached(nameof(IsSmartAssistantChatVisible), typeof(bool), typeof(MainTabbedPage), false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSmartAssistantChatVisibilityChanged);

        private const double OpacityWhenSmartAssistantChatInvisible = 0;
        private const double OpacityWhenSmartAssistantChatVisibleFully = 1;

        private readonly ILogger _logger;
        /// <summary>
        /// Becomes true at the first Disappearing, so only appearances before then snap the sheet
        /// closed.
        /// </summary>
        private bool _isAppLoaded = false;
        /// <summary>
        /// Starts at 0x0, so the first real allocation always passes the same-size check; it is a
        /// field, so setting Width and Height changes the stored value.
        /// </summary>
        private Size _lastSize = new Size(0, 0);

        public MainTabbedPage(ILogger logger)
        {
            InitializeComponent();
            _logger = logger;

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            BindingContextChanged += OnBindingContextChanged;
            Appearing += OnAppearing;
            Disappearing += OnDisappearing;
        }

        public bool IsSmartAssistantChatVisible
        {
            get => (bool) GetValue(IsSmartAssistantChatVisibleProperty);
            set => SetValue(IsSmartAssistantChatVisibleProperty, value);
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                if (_lastSize.Width == width && _lastSize.Height == height)
                {
                    return;
                }

                _lastSize.Width = width;
                _lastSize.Height = height;

                // The hidden offset equals BottomSheet.Height, so after a resize a closed sheet is
                // moved again with no animation to sit just below the new height.
                if (!IsSmartAssistantChatVisible)
                {
                    await HideSmartAssistantChatAsync(0);
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "2427F000-380D-4A70-B039-4F50745E8CC5", nameof(OnSizeAllocated));
            }
        }

        private static async void OnSmartAssistantChatVisibilityChanged(BindableObject bindable, object oldValue,
            object newValue)
        {
            // Changes on any other bindable object are ignored.
            if (!(bindable is MainTabbedPage control))
            {
                return;
            }

            var value = (bool) newValue;
            if (value)
            {
                await control.ShowSmartAssistantChatAsync();
            }
            else
            {
                await control.HideSmartAssistantChatAsync();
            }
        }

        private void OnDisappearing(object sender, EventArgs e)
        {
            _isAppLoaded = true;
        }

        private async void OnAppearing(object sender, EventArgs e)
        {
            try
            {
                if (!_isAppLoaded)
                {
                    await HideSmartAssistantChatAsync(0);
                }

                videoMonitoring.OnAppearing();
            }
            catch (Exception exc)
            {
                _logger.LogError("f7acac81-9172-417f-8c27-25539a2e63b4", exc.ToString());
            }
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Binds to the same-named path on the new binding context, and does this again each
            // time the context changes.
            this.SetBinding(IsSmartAssistantChatVisibleProperty, $"{nameof(IsSmartAssistantChatVisible)}");
        }

        private async void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            var totalY = e.TotalY;
#pragma warning disable 618
            // On Android the pan total is added to the sheet's current translation before use, so
            // the value passed on is treated as the sheet's target position.
            if (Device.RuntimePlatform == Device.Android)
            {
                totalY += BottomSheet.TranslationY;
            }

            SmartAssistantChatView.UnfocusKeyboard();
            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    await TranslateSmartAssistantChatPanelAsync(totalY);
                    break;
                case GestureStatus.Completed:
                    // On release the sheet closes if it has been dragged more than halfway down,
                    // e.g. Height 600 and TranslationY 350 > 300 closes it, and 250 reopens it.
                    if (BottomSheet.TranslationY > BottomSheet.Height / 2)
                    {
                        await HideSmartAssistantChatAsync();
                        // Setting the property also updates the bound source and runs the change
                        // callback.
                        IsSmartAssistantChatVisible = false;
                    }
                    else
                    {
                        await ShowSmartAssistantChatAsync();
                        IsSmartAssistantChatVisible = true;
                    }

                    break;
            }
        }

        private async Task TranslateSmartAssistantChatPanelAsync(double translationY)
        {
            try
            {
                // Negative offsets are ignored, so the sheet cannot be dragged above its open
                // position.
                if (translationY < 0)
                {
                    return;
                }

                // Opacity falls linearly from 1 to 0.3 over the sheet's height, e.g. Height 600
                // and translationY 300 give ratio 0.5 and opacity 0.65.
                var ratio = translationY / BottomSheet.Height;
                var opacity = 1 - ratio * 0.7;
                await Task.WhenAll(
                    BottomSheet.TranslateTo(0, translationY, 20),
                    BottomSheet.FadeTo(opacity, 20));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "00FDD48B-091C-4E2B-BE14-634175818D2C", $"The error occurred while translation chat panel");
            }
        }

        private async Task ShowSmartAssistantChatAsync()
        {
            try
            {
                // The button stays disabled while the sheet is open and is enabled again only when
                // a hide completes.
                SmartAssistantButton.IsEnabled = false;

                BottomSheet.IsVisible = true;
                await Task.WhenAll(
                    BottomSheet.FadeTo(OpacityWhenSmartAssistantChatVisibleFully, 250, Easing.Linear),
                    BottomSheet.TranslateTo(0, 0, 250, Easing.Linear));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "2427F0F3-380D-4A70-B039-4F50745E8CC5", $"The error occurred while showing chat view");
            }
        }

        /// <summary>
        /// A length of 0 moves and fades the sheet at once, which the size and appearance handlers
        /// use for the initial off-screen position.
        /// </summary>
        private async Task HideSmartAssistantChatAsync(uint lenght = 250)
        {
            try
            {
                SmartAssistantButton.IsEnabled = false;

                await Task.WhenAll(
                    BottomSheet.FadeTo(OpacityWhenSmartAssistantChatInvisible, lenght, Easing.SinOut),
                    BottomSheet.TranslateTo(0, BottomSheet.Height, lenght, Easing.SinOut));

                // The sheet is hidden only after both animations finish, so the fade-out and slide
                // stay visible.
                BottomSheet.IsVisible = false;
                SmartAssistantButton.IsEnabled = true;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "65F2AAC9-E017-4449-9B1E-E564DABF25FA", $"The error occurred while hiding chat view");
            }
        }
    }
}
