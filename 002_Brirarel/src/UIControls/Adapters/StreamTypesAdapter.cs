/*
 * Turns a list of stream qualities into recycler rows built from the shared bottom-sheet item
 * layout, each with a localized name. A selection is passed out as the tapped view, and the
 * adapter itself never changes the list or the marked quality.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Brirarel.UIControls.ViewHolders;
using Common.Helpers;
using Core.Helpers.Localization;

namespace Brirarel.UIControls.Adapters
{
	/// <summary>
	/// Rows of the fullscreen video qualities, each showing the quality's name; the stored one is
	/// marked in the given colour.
	/// </summary>
	public class StreamTypesAdapter : RecyclerView.Adapter
	{
		private readonly StreamType _selectedStreamType;
		private readonly Color _selectedColor;

		public StreamTypesAdapter(List<StreamType> streamTypes, StreamType selectedStreamType, Color selectedColor)
		{
			StreamTypes = streamTypes;
			_selectedStreamType = selectedStreamType;
			_selectedColor = selectedColor;
		}

		/// <summary>
		/// Raised with the tapped row's view; its adapter position gives the quality.
		/// </summary>
		public event Action<View> StreamTypeSelected;

		public List<StreamType> StreamTypes { get; }

		public override int ItemCount => StreamTypes.Count;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.bottom_sheet_item, parent, false);
			var holder = new BottomSheetItemsDialogViewHolder(itemView);
			// Subscribed once when the holder is made, not on each bind, so a recycled row never
			// gets a second handler.
			holder.ItemClicked += view => StreamTypeSelected?.Invoke(view);
			return holder;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var itemText = ((BottomSheetItemsDialogViewHolder)holder).ItemText;
			itemText.Text = GetName(StreamTypes[position]);
			// Every bind sets the colour either way, since a recycled holder may still show the
			// selected colour from an earlier row.
			itemText.SetTextColor(StreamTypes[position] == _selectedStreamType ? _selectedColor : Color.Black);
		}

		private static string GetName(StreamType streamType)
		{
			switch (streamType)
			{
				case StreamType.highres:
					return LocalizationResource.QualityHigh;
				case StreamType.midres:
					return LocalizationResource.QualityMiddle;
				case StreamType.autoqua:
					return LocalizationResource.QualityAuto;
				// Any value other than highres, midres or autoqua is named maximum quality.
				default:
					return LocalizationResource.QualityMaximum;
			}
		}
	}
}
