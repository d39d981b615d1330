/*
 * Queue of raw frames whose overflow handling works on whole groups of frames. Instead of dropping
 * single oldest items, _Shrink drops the frames that come before an independent frame, found by a
 * case-insensitive match on ContentType. All other behaviour comes from DataQueue and its base.
 */
using System.Linq;
using Common.Helpers;

namespace Common.Util
{
    public class DependentFrameQueue : DataQueue<RawFrame>
    {
        public DependentFrameQueue(int maxItemsSize, int denyToEnqueueSize = 5000, bool needFullDecode = false)
            : this(maxItemsSize, denyToEnqueueSize, null, needFullDecode)
        {
        }

        public DependentFrameQueue(int maxItemsSize, int denyToEnqueueSize, string groupName, bool needFullDecode = false)
            : base(maxItemsSize, denyToEnqueueSize, groupName, needFullDecode)
        {
        }

        /// <summary>
        /// Returns the position of the first frame at or after fromWhich whose ContentType equals
        /// the i-frame type, ignoring case, or -1 if there is none. Each ElementAt call walks the
        /// queue from its head.
        /// </summary>
        private int GetIndependentIx(int fromWhich)
        {
            for (int i = fromWhich; i < Items.Count; i++)
            {
                if (Items.ElementAt(i).ContentType.Equals("video, h264, i-frame", System.StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        protected override void _Enqueue(RawFrame data)
        {
            base._Enqueue(data);
        }

        protected override bool _Shrink()
        {
            var result = false;
            var independentIx = GetIndependentIx(0);
            if (independentIx < 0) return result;
            while ((Items.Count - independentIx > MaxItemsSize) && independentIx >= 0)
            {
                // A leading independent frame is dropped only when another independent frame
                // follows it.
                if (independentIx == 0)
                {
                    var secondIndependentIx = GetIndependentIx(1);
                    if (secondIndependentIx == -1) break;
                    Items.Dequeue();
                    result = true;
                }
                else
                {
                    for (var i = 0; i < independentIx; i++)
                    {
                        Items.Dequeue();
                        result = true;
                    }
                }
                independentIx = GetIndependentIx(0);
            }
            return result;
        }
    }
}
