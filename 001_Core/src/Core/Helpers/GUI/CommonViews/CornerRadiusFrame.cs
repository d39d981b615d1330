using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// Frame whose corners may differ, e.g. "20,20,0,0" rounds only the top ones. The platform
    /// renderer draws CustomCornerRadius in place of Frame.CornerRadius.
    /// </summary>
    public class CornerRadiusFrame : Frame
    {
        public static readonly BindableProperty CustomCornerRadiusProperty = BindableProperty.Create(nameof(CustomCornerRadius), typeof(CornerRadius), typeof(CornerRadiusFrame), default(CornerRadius));

        public CornerRadius CustomCornerRadius
        {
            get => (CornerRadius)GetValue(CustomCornerRadiusProperty);
            set => SetValue(CustomCornerRadiusProperty, value);
        }
    }
}
