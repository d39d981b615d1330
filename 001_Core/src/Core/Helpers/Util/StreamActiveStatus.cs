/*
 * A stream-running flag, volatile so other threads see writes, plus a thread name.
 */
namespace Core.Helpers.Util
{
    public class StreamActiveStatus
    {
        public volatile bool StreamActive;
        public string ThreadName;

    }
}
