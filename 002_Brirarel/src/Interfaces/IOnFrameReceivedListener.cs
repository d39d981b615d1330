/*
 * Callback that receives the timestamp of a frame that has arrived.
 */
using System;

namespace Brirarel.Interfaces
{
    public interface IOnFrameReceivedListener
    {
        void OnFrameReceived(DateTime timeStamp);
    }
}
