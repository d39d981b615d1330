using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Core.Helpers.Localization;

namespace Brirarel.Util
{
	/// <summary>
	/// Saves screenshots as JPEG pictures in the app's pictures folder on the device's storage,
	/// which needs no storage permission, named after the camera and the moment.
	/// </summary>
	public class BitmapSaver
	{
		/// <summary>
		/// Android's name of the pictures folder (Environment.DirectoryPictures).
		/// </summary>
		private const string DirectoryPictures = "Pictures";
		private const int JpegQuality = 95;

		/// <summary>
		/// Writes the picture off the main thread and tells the user once it is saved; a failure is
		/// thrown after the partly written file is removed.
		/// </summary>
		public async Task SaveBitmapToStorageAsync(Activity activity, Bitmap bitmap, string cameraName)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException(nameof(bitmap), "No picture to save");
			}

			var folder = activity.GetExternalFilesDir(DirectoryPictures).AbsolutePath;
			var path = System.IO.Path.Combine(folder, $"{GetFileNamePart(cameraName)}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.jpg");
			await Task.Run(() =>
			{
				try
				{
					using (var stream = new FileStream(path, FileMode.Create))
					{
						if (!bitmap.Compress(Bitmap.CompressFormat.Jpeg, JpegQuality, stream))
						{
							throw new IOException($"The picture could not be encoded to {path}");
						}
					}
				}
				catch
				{
					File.Delete(path);
					throw;
				}
			});
			activity.RunOnUiThread(() => Toast.MakeText(activity, LocalizationResource.ScreenshotSaved, ToastLength.Short).Show());
		}

		/// <summary>
		/// The camera's name with what a file name can't hold replaced by '_'.
		/// </summary>
		private static string GetFileNamePart(string cameraName)
		{
			var invalid = System.IO.Path.GetInvalidFileNameChars();
			var name = new string((cameraName ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
			return string.IsNullOrEmpty(name) ? "Screenshot" : name;
		}
	}
}
