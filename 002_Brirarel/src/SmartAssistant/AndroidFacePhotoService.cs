using System;
using System.IO;
using System.Threading.Tasks;
using Core.Helpers.Logging;
using Core.Helpers.SmartAssistant.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Brirarel.SmartAssistant
{
	/// <summary>
	/// The face photo the assistant asks for: the front camera's picture as JPEG, or nothing when
	/// the user cancels or the device has no camera to take it with.
	/// </summary>
	internal class AndroidFacePhotoService : IFacePhotoService
	{
		private readonly ILogger _logger;

		public AndroidFacePhotoService(ILogger logger)
		{
			_logger = logger;
		}

		public async Task<PhotoResult> GetFacePhotoAsync()
		{
			try
			{
				await CrossMedia.Current.Initialize();
				if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				{
					return new PhotoResult { IsPhotoTaken = false };
				}

				var options = new StoreCameraMediaOptions
				{
					Directory = "SmartAssistant",
					Name = "face.jpg",
					DefaultCamera = CameraDevice.Front,
					PhotoSize = PhotoSize.Medium,
					CompressionQuality = 90
				};

				using (var photo = await CrossMedia.Current.TakePhotoAsync(options))
				{
					if (photo == null)
					{
						return new PhotoResult { IsPhotoTaken = false };
					}

					using (var stream = photo.GetStream())
					using (var bytes = new MemoryStream())
					{
						await stream.CopyToAsync(bytes);
						return new PhotoResult { IsPhotoTaken = true, PhotoBytes = bytes.ToArray() };
					}
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "a6d3f0b8-41c7-4e92-b5a0-8f27c1e9d364", "The face photo could not be taken");
				return new PhotoResult { IsPhotoTaken = false };
			}
		}
	}
}
