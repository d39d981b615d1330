/*
 * Holds the views of one push-log row so the RecyclerView adapter binds data without searching the
 * layout again; all six are looked up once in the constructor.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Brirarel.ViewHolders
{
	public class PushLogItemViewHolder : RecyclerView.ViewHolder
	{
		public TextView messageBodyView;
		public TextView messageSenderView;
		public TextView messageTimeView;
		public TextView messageDateView;
		public TextView messageChannelView;
		public ImageView viewedIndicator;

		/// <summary>
		/// FindViewById returns null for an id the row layout lacks, so the matching field is null
		/// in that case.
		/// </summary>
		public PushLogItemViewHolder(View itemView) : base(itemView)
		{
			messageBodyView = itemView.FindViewById<TextView>(Resource.Id.messageBody);
			messageSenderView = itemView.FindViewById<TextView>(Resource.Id.messageSender);
			messageTimeView = itemView.FindViewById<TextView>(Resource.Id.messageTime);
			messageDateView = itemView.FindViewById<TextView>(Resource.Id.messageDate);
			messageChannelView = itemView.FindViewById<TextView>(Resource.Id.messageChannel);
			viewedIndicator = itemView.FindViewById<ImageView>(Resource.Id.viewed_indicator);
		}
	}
}
