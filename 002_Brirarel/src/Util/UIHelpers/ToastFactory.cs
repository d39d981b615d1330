/*
 * Creates short toasts with a custom layout: the toast layout is inflated, its text view is
 * filled, and the view is set on a new Toast. The second overload also sets an image on that
 * layout.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Brirarel.Util.UIHelpers
{
    public static class ToastFactory
    {
        public static Toast CreateToast(Context context, string text)
        {
            var view = ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.toast, null);
            view.FindViewById<TextView>(Resource.Id.text).Text = text;
            return new Toast(context)
            {
                Duration = ToastLength.Short,
                View = view
            };
        }

        public static Toast CreateToast(Context context, string text, int imageId)
        {
            var result = CreateToast(context, text);

            // The toast layout must contain an ImageView with id image_search; otherwise
            // FindViewById returns null and this call throws.
            result.View.FindViewById<ImageView>(Resource.Id.image_search).SetImageResource(imageId);

            return result;
        }
    }
}
