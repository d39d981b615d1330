// Stands in for Rg.Plugins.Popup's popup animations. Core.Helpers' AnimatedDialogView keeps an
// IPopupAnimation in a bindable property, defaulting to a FadeAnimation built in code, and
// MenuDialogView.xaml sets a MoveAnimation with DurationIn/Out="200", EasingIn/Out="SinOut"/"SinIn"
// (read through Xamarin.Forms' Easing type converter) and HasBackgroundAnimation="True".
// Nothing in the project plays them, so they only carry those settings.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    /// <summary>The type a dialog view's animation setting is held as.</summary>
    public interface IPopupAnimation
    {
    }
}

namespace Rg.Plugins.Popup.Animations
{
    using Rg.Plugins.Popup.Interfaces.Animations;

    /// <summary>Fades the popup in and out.</summary>
    public class FadeAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }

    /// <summary>Slides the popup in and out.</summary>
    public class MoveAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}
