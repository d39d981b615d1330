/*
 * Frame that reacts to touch by swapping its background color and, on a click, raising Tapped and
 * executing its command. The constructor attaches one ClickGestureRecognizer and listens to its
 * three events. A press sets BackgroundColorOnPressed, while a release or a click sets
 * BackgroundColorOnReleased, so the pressed color shows only between a press and the next release
 * or click.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    public class ClickableFrame : Frame
    {
        /// <summary>
        /// Declared as attached properties, but this class reads them only through its own getters
        /// and setters.
        /// </summary>
        public static readonly BindableProperty BackgroundColorOnPressedProperty = BindableProperty.CreateAttached("BackgroundColorOnPressed", typeof(Color), typeof(ClickableFrame), default(Color));
        public static readonly BindableProperty BackgroundColorOnReleasedProperty = BindableProperty.CreateAttached("BackgroundColorOnReleased", typeof(Color), typeof(ClickableFrame), default(Color));
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(ClickableFrame), default(ICommand));
        /// <summary>
        /// Unlike the other three, this is a plain bindable property, two-way by default.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ClickableFrame), default(object), BindingMode.TwoWay);

        public ClickableFrame()
        {
            var gestureRecognizer = new ClickGestureRecognizer();
            gestureRecognizer.Pressed += GestureRecognizerOnPressed;
            gestureRecognizer.Released += GestureRecognizerOnReleased;
            gestureRecognizer.Clicked += GestureRecognizerOnClicked;
            GestureRecognizers.Add(gestureRecognizer);
        }

        public event EventHandler Tapped;

        public Color BackgroundColorOnPressed
        {
            get => (Color)GetValue(BackgroundColorOnPressedProperty);
            set => SetValue(BackgroundColorOnPressedProperty, value);
        }

        public Color BackgroundColorOnReleased
        {
            get => (Color)GetValue(BackgroundColorOnReleasedProperty);
            set => SetValue(BackgroundColorOnReleasedProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        private void GestureRecognizerOnPressed(object sender, EventArgs e)
        {
            // Overwrites BackgroundColor, so any color set earlier is replaced until a release or
            // click assigns BackgroundColorOnReleased.
            BackgroundColor = BackgroundColorOnPressed;
        }

        private void GestureRecognizerOnReleased(object sender, EventArgs e)
        {
            BackgroundColor = BackgroundColorOnReleased;
        }

        /// <summary>
        /// The color is restored first, then Tapped subscribers run, then Command runs with
        /// CommandParameter. With no Command set, only the color change and the event happen.
        /// </summary>
        private void GestureRecognizerOnClicked(object sender, EventArgs e)
        {
            BackgroundColor = BackgroundColorOnReleased;
            Tapped?.Invoke(this, e);

            Command?.Execute(CommandParameter);
        }
    }
}
