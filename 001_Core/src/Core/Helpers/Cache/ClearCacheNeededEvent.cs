/*
 * Prism event with no payload; ImageCache subscribes to it to empty its RAM cache.
 */
using Prism.Events;

namespace Core.Helpers.Cache
{
    public class ClearCacheNeededEvent : PubSubEvent
    { }
}
