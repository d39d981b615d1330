/*
 * Holds a command, a long-tap command and a shared parameter as attached properties, so any view
 * can carry them from XAML. The platform effect found under the id passed to the base constructor
 * reads these values from the view it is attached to. This class itself only stores values and
 * does not run either command.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Effects
{
    /// <summary>
    /// Lets a view tell a tap from a long press. The platform effect runs Command on a tap and
    /// LongTapCommand on a long press, each with CommandParameter.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        /// <summary>
        /// Attached rather than instance properties, because a view carries the values, not the
        /// effect; each static Get/Set pair is the accessor XAML needs for them.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), default(ICommand));
        public static readonly BindableProperty LongTapCommandProperty = BindableProperty.CreateAttached("LongTapCommand", typeof(ICommand), typeof(LongPressedEffect), default(ICommand));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), default(object));

        /// <summary>
        /// The id has to match the name the platform project registers its effect under; with no
        /// match, no platform effect is attached and neither command ever runs.
        /// </summary>
        public LongPressedEffect() : base("Brirarel.LongPressedEffect")
        {
        }

        /// <summary>
        /// Returns null when the view never had a command set, since the default is
        /// default(ICommand).
        /// </summary>
        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }

        public static ICommand GetLongTapCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(LongTapCommandProperty);
        }

        public static void SetLongTapCommand(BindableObject view, ICommand value)
        {
            view.SetValue(LongTapCommandProperty, value);
        }

        public static object GetCommandParameter(BindableObject view)
        {
            return view.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(BindableObject view, object value)
        {
            view.SetValue(CommandParameterProperty, value);
        }
    }
}
