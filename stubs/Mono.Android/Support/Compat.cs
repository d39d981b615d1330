// Stands in for ContextCompat (Android.Support.V4.Content) of the Android Support library: a drawable
// resource as a drawable (its image when it has one, else an empty drawable standing for it).
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Context context, int id)
        {
            var bitmap = BitmapFactory.DecodeResource(context.Resources, id);
            return bitmap != null ? new BitmapDrawable(context.Resources, bitmap) : (Drawable)new ColorDrawable(Color.Transparent);
        }
    }
}
