using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Support.V4.Content.Res;
using Android.Views;

namespace Brirarel.Util
{
	/// <summary>
	/// Colours read from the app's resources, and drawables tinted with the app's accent colour.
	/// </summary>
	public static class AndroidColorUtils
	{
		/// <summary>
		/// The colour resource <paramref name="colorId"/> as a colour; throws for an id that is not a colour.
		/// </summary>
		public static Color GetColorFromResources(Context context, int colorId)
		{
			return new Color(ResourcesCompat.GetColor(context.Resources, colorId, null));
		}

		/// <summary>
		/// A copy of the drawable resource tinted with the accent colour, for the Android versions
		/// that don't tint a view's drawable themselves.
		/// </summary>
		public static Drawable TintDrawable(View view, int drawableId)
		{
			// Mutate gives the copy its own state, so other users of the resource keep their colours.
			var drawable = ContextCompat.GetDrawable(view.Context, drawableId).Mutate();
			drawable.SetColorFilter(GetColorFromResources(view.Context, Resource.Color.colorAccent), PorterDuff.Mode.SrcAtop);
			return drawable;
		}
	}
}
