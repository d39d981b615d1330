using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Utils
{
    /// <summary>
    /// Runs Command, with the event's arguments as its parameter, whenever the view it is attached
    /// to raises the event named EventName. The event is looked up from the view's own type down
    /// to its bases, so an event a control declares anew wins over the one it hides.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), default(string));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), default(ICommand));

        private static readonly MethodInfo OnEventMethod = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));

        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            // The behaviour sits in the view's Behaviors, outside the tree, so it follows the
            // view's binding context for its own bindings.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;

            _eventInfo = FindEvent(bindable.GetType(), EventName)
                         ?? throw new ArgumentException($"{bindable.GetType().Name} has no event named {EventName}.");
            _handler = OnEventMethod.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            _eventInfo?.RemoveEventHandler(bindable, _handler);
            _eventInfo = null;
            _handler = null;
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            BindingContext = null;

            base.OnDetachingFrom(bindable);
        }

        private static EventInfo FindEvent(Type type, string name)
        {
            for (; type != null; type = type.GetTypeInfo().BaseType)
            {
                var eventInfo = type.GetTypeInfo().GetDeclaredEvent(name);
                if (eventInfo != null)
                {
                    return eventInfo;
                }
            }

            return null;
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((BindableObject)sender).BindingContext;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            var command = Command;
            if (command != null && command.CanExecute(eventArgs))
            {
                command.Execute(eventArgs);
            }
        }
    }
}
