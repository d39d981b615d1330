/*
 * Adapts a list of notification messages to an Android list view, filling one row per message with
 * its body, sender name, timestamp and subject. The adapter works directly on the list passed to
 * its constructor. Adding or removing through the adapter therefore also changes the caller's
 * list, and each change calls NotifyDataSetChanged so the view redraws.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Core.Helpers.PushNotification;

namespace Brirarel
{
    public class LogListItemAdapter : BaseAdapter<INotificationMessage>
    {
        private List<INotificationMessage> _messages;
        private Activity _context;
        private float _viewX = 0;

        public LogListItemAdapter(Activity context, List<INotificationMessage> messages)
        {
            _messages = messages;
            _context = context;
        }

        /// <summary>
        /// Item ids are just positions, so an id shifts when an earlier message is removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused as it is, and only a missing one is inflated from
            // log_list_item. All four texts and the body colour are overwritten below, so nothing
            // from the previous message stays.
            var view = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.log_list_item, null);
            var message = _messages[position];
            var messageBodyText = view.FindViewById<TextView>(Resource.Id.LogListItemText);
            var messageSenderNameText = view.FindViewById<TextView>(Resource.Id.LogListItemSenderName);
            var messageTimestampText = view.FindViewById<TextView>(Resource.Id.LogListItemTimestamp);
            var messageSubjectNameText = view.FindViewById<TextView>(Resource.Id.LogListItemSubjectName);
            // The body of an unread message is shown in orange, and a read one in white.
            if (message.IsViewed)
            {
                messageBodyText.SetTextColor(Color.White);
            }
            else
            {
                messageBodyText.SetTextColor(Color.Orange);
            }

            messageBodyText.Text = message.Body;
            messageSenderNameText.Text = message.SenderName;

            messageTimestampText.Text = message.Timestamp.ToString();
            messageSubjectNameText.Text = message.SubjectName;
            return view;
        }

        public override int Count => _messages.Count;

        public override INotificationMessage this[int index]
        {
            get { return _messages[index]; }
        }

        public void RemoveView(int position)
        {
            _messages.RemoveAt(position);
            NotifyDataSetChanged();
        }

        public void AddMessage(INotificationMessage message)
        {
            _messages.Add(message);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// A null array is ignored. Otherwise each message goes through AddMessage, so
        /// NotifyDataSetChanged fires once per item, for example three times for three messages.
        /// </summary>
        public void Addmessages(INotificationMessage[] messages)
        {
            if (messages != null)
            {
                foreach (var message in messages)
                {
                    AddMessage(message);
                }
            }
        }
    }
}
