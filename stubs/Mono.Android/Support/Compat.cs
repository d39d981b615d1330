// Stands in for ContextCompat and FileProvider (Android.Support.V4.Content) of the Android Support
// library: a drawable resource as a drawable (its image when it has one, else an empty drawable
// standing for it), and a content URI for a file in the folder Resources/xml/file_paths.xml shares.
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

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// content://authority/external_files/path for a file under the external files folder, the
        /// one root the app's file_paths.xml names; any other file is refused, as on Android.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var root = context.GetExternalFilesDir(null).AbsolutePath;
            var path = System.IO.Path.GetRelativePath(root, file.AbsolutePath);
            if (path.StartsWith("..") || System.IO.Path.IsPathRooted(path))
                throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
            return Android.Net.Uri.Parse($"content://{authority}/external_files/{path.Replace('\\', '/')}");
        }
    }
}
