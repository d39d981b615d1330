using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.OS;
using Common.Helpers;
using Brirarel.Util;
using Manager;

namespace Brirarel.Views.Multipicture
{
	/// <summary>
	/// Decodes a batch of grid frames off the main thread and then shows them. A frame goes to every
	/// cell showing its camera, decoded at that cell's size; the cells are noted when the task is
	/// made, on the main thread, and a cell given another camera meanwhile is left alone.
	/// </summary>
	public class MultipictureDecodeBitmapAsyncTask : AsyncTask<RawFrame, Java.Lang.Object, List<MultipictureDecodeBitmapAsyncTask.DecodedFrame>>
	{
		private readonly List<(MultipictureCell Cell, Guid CameraId, int Width, int Height)> _cells;

		public MultipictureDecodeBitmapAsyncTask(MultipictureView multipictureView)
		{
			_cells = multipictureView.GetCells()
				.Where(cell => !cell.IsEmpty)
				.Select(cell => (cell, cell.CameraId, cell.Width, cell.Height))
				.ToList();
		}

		protected override List<DecodedFrame> RunInBackground(params RawFrame[] frames)
		{
			var decodedFrames = new List<DecodedFrame>();
			foreach (var frame in frames.Where(frame => frame != null))
			{
				foreach (var cell in _cells.Where(cell => cell.CameraId == frame.CameraId))
				{
					try
					{
						var bitmap = BitmapHelper.DecodeBitmapFromArray(frame.Data, cell.Width, cell.Height);
						if (bitmap != null)
						{
							decodedFrames.Add(new DecodedFrame(cell.Cell, cell.CameraId, bitmap));
						}
					}
					catch (Exception ex)
					{
						AndroidApplicationManager.Log?.LogError(ex, "5B8E2D41-7C3A-4F69-9E0B-2A6D1C4F8E37", "Decoding of a multipicture frame");
					}
				}
			}

			return decodedFrames;
		}

		protected override void OnPostExecute(List<DecodedFrame> decodedFrames)
		{
			foreach (var decodedFrame in decodedFrames)
			{
				using (decodedFrame.Bitmap)
				{
					if (decodedFrame.Cell.CameraId == decodedFrame.CameraId)
					{
						decodedFrame.Cell.ShowFrame(decodedFrame.Bitmap);
					}
				}
			}
		}

		/// <summary>
		/// A frame decoded for one cell.
		/// </summary>
		public class DecodedFrame
		{
			public DecodedFrame(MultipictureCell cell, Guid cameraId, Bitmap bitmap)
			{
				Cell = cell;
				CameraId = cameraId;
				Bitmap = bitmap;
			}

			public MultipictureCell Cell { get; }

			public Guid CameraId { get; }

			public Bitmap Bitmap { get; }
		}
	}
}
