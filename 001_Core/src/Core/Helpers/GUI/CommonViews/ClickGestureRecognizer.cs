/*
 * Gesture recognizer that holds a command and parameter and relays press, release and click as
 * events. It detects no touches itself, so some caller must invoke SendPressed, SendReleased and
 * SendClicked for the events to fire.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    public class ClickGestureRecognizer : Element, IGestureRecognizer, INotifyPropertyChanged
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ClickGestureRecognizer), default(ICommand));
        /// <summary>
        /// Two-way by default, unlike Command.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ClickGestureRecognizer), default(object), BindingMode.TwoWay);

        public event EventHandler Pressed;

        public event EventHandler Released;

        public event EventHandler Clicked;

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

        /// <summary>
        /// Each Send method raises its event with the recognizer as sender and empty args, and does
        /// nothing when no handler is attached.
        /// </summary>
        public void SendPressed()
        {
            Pressed?.Invoke(this, EventArgs.Empty);
        }

        public void SendReleased()
        {
            Released?.Invoke(this, EventArgs.Empty);
        }

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
