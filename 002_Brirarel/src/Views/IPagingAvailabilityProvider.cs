/*
 * Asks the implementer whether paging is enabled right now.
 */
namespace Brirarel.Views
{
    public interface IPagingAvailabilityProvider
    {
        bool IsPagingEnabled();
    }
}
