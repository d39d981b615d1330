/*
 * Lets XAML attach an Elevation to any View. Setting it above zero adds one platform shadow
 * effect, resolved by its registered name, and setting it back to zero removes that effect.
 */
using System.Linq;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Effects
{
	public class ShadowEffect : RoutingEffect
	{
		public ShadowEffect() :
			base("Brirarel.ShadowEffect")
		{
		}

		public static readonly BindableProperty ElevationProperty =
			BindableProperty.CreateAttached(
				"Elevation",
				typeof(int),
				typeof(ShadowEffect),
				0,
				propertyChanged: OnElevationChanged);

		public static int GetElevation(BindableObject view)
		{
			return (int)view.GetValue(ElevationProperty);
		}

		public static void SetElevation(BindableObject view, int value)
		{
			view.SetValue(ElevationProperty, value);
		}

		private static void OnElevationChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var view = bindable as View;
			// Non-View bindables are ignored.
			if (view == null)
			{
				return;
			}

			int shadowRadius = (int)newValue;
			ShadowEffect shadowEffect = view.Effects.OfType<ShadowEffect>().FirstOrDefault();
			// Only changes to or from zero add or remove anything, so moving between positive
			// values keeps the existing effect.
			if (shadowRadius > 0 && shadowEffect == null)
			{
				view.Effects.Add(new ShadowEffect());
			}

			if (shadowRadius == 0 && shadowEffect != null)
			{
				view.Effects.Remove(shadowEffect);
			}
		}
	}
}
