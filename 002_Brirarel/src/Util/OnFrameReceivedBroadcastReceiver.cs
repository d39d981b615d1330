/*
 * Turns a frame-received broadcast into a .NET event carrying the frame's timestamp. The timestamp
 * travels as a long intent extra in DateTime.ToBinary form. A missing extra falls back to the
 * current local time.
 */
using System;
using Android.Content;

namespace Brirarel.Util
{
    public class OnFrameReceivedBroadcastReceiver : BroadcastReceiver
    {
        public static readonly string FrameTimestampExtra = "com.brirarel.mobile.Timestamp";
        public static readonly string FrameReceivedAction = "com.brirarel.mobile.Action_FrameReceived";

        public event EventHandler<DateTime> FrameReceived;

        public override void OnReceive(Context context, Intent intent)
        {
            // FromBinary restores both the ticks and the DateTimeKind that ToBinary encoded.
            var frameTimestamp = DateTime.FromBinary(intent.GetLongExtra(FrameTimestampExtra, DateTime.Now.ToBinary()));
            RaiseFrameReceived(frameTimestamp);
        }

        private void RaiseFrameReceived(DateTime dateTime)
        {
            FrameReceived?.Invoke(this, dateTime);
        }
    }
}
