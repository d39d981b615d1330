/*
 * Groups times into today, yesterday or earlier, in that order.
 */
namespace Brirarel.Models
{
    public enum TimePeriod
    {
        Today,
        Yesterday,
        Earlier
    }
}
