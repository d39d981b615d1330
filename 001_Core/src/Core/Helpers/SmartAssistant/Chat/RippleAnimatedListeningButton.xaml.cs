/*
 * Drives a pulsing ripple: while IsAnimated is true, two images repeatedly grow to scale 2 while
 * fading out, then ease back to their resting scale and opacity. Setting IsAnimated runs
 * OnAnimatedPropertyChanged, which starts the loop in StartAnimationAsync or cancels it through
 * StopAnimation. Both share one CancellationTokenSource field, and the token is checked only
 * between phases, so a stop lets the running phase finish.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.SmartAssistant.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RippleAnimatedListeningButton : ContentView
    {
        #region Static and bindable fields
        
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached(nameof(Command), typeof(ICommand), typeof(RippleAnimatedListeningButton), null);
        /// <summary>
        /// A change to this value starts or stops the ripple. The default of false means nothing
        /// animates at first.
        /// </summary>
        public static readonly BindableProperty IsAnimatedProperty = BindableProperty.CreateAttached(nameof(IsAnimated), typeof(bool), typeof(RippleAnimatedListeningButton), false, propertyChanged: OnAnimatedPropertyChanged);

        #endregion
        
        #region Constants

        /// <summary>
        /// Duration in milliseconds of each phase, so one grow-and-return cycle takes about 1000
        /// ms.
        /// </summary>
        private const int AnimationLength = 500;
        private const double DefaultImageOpacity = 0.3;
        private const double DefaultImageScale   = 1.6;

        #endregion

        #region Fields

        private CancellationTokenSource _cancellationTokenSource;

        #endregion
        
        #region Creators
        
        public RippleAnimatedListeningButton()
        {
            InitializeComponent();

            Image1.Scale   = DefaultImageScale;
            Image2.Scale   = DefaultImageScale;
            Image1.Opacity = DefaultImageOpacity;
            Image2.Opacity = DefaultImageOpacity;
        }

        #endregion
        
        #region Properties
        
        public ICommand Command => (ICommand)GetValue(CommandProperty);
        
        public bool IsAnimated
        {
            get => (bool)GetValue(IsAnimatedProperty);
            set => SetValue(IsAnimatedProperty, value);
        }
        
        #endregion

        #region Static methods
        
        /// <summary>
        /// A false value stops the loop, and a true value awaits the loop until it is cancelled.
        /// Any exception is caught and ignored here.
        /// </summary>
        private static async void OnAnimatedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (!( bindable is RippleAnimatedListeningButton ripple ))
                    return;

                if (!(bool)newValue)
                {
                    ripple.StopAnimation();
                    return;
                }

                await ripple.StartAnimationAsync();
            }

            catch (Exception)
            {
            }
        }
        
        #endregion
        
        #region Auxiliary methods
        
        private static async Task PumpImageAsync(Image image, CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return;

            await Task.WhenAll(image.ScaleTo(2, AnimationLength, Easing.SinIn), image.FadeTo(0, AnimationLength));
            
            // When stopped mid-cycle, the image snaps straight back to its resting values rather
            // than animating there.
            if (token.IsCancellationRequested)
            {
                image.Scale   = DefaultImageScale;
                image.Opacity = DefaultImageOpacity;
                return;
            }

            await Task.WhenAll(image.ScaleTo(DefaultImageScale, AnimationLength, Easing.SinInOut), image.FadeTo(DefaultImageOpacity, AnimationLength));
        }

        private void StopAnimation()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
        }
        
        private async Task StartAnimationAsync()
        {
            // Cancelling an earlier source ends a loop that is already running before the new one
            // begins.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            // Both images pump together. The token is rechecked only after both finish.
            while (!token.IsCancellationRequested)
            {
                await Task.WhenAll(PumpImageAsync(Image1, token), PumpImageAsync(Image2, token));
            }
        }
        
        #endregion
    }
}
