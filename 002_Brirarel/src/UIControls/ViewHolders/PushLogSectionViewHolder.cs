/*
 * Binds a section header row in the push log, which shows only a title.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Brirarel.UIControls.ViewHolders
{
    public class PushLogSectionViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// View-type number 1, distinct from PushNotificationViewHolder's 2.
        /// </summary>
        public static readonly int Type = 1;
        
        public TextView Title { get; set; }    

        public PushLogSectionViewHolder(View itemView) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.tv_push_log_section_title);
        }
    }
}
