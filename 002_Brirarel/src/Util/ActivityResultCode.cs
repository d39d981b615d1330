/*
 * Request codes for activity results; the rating email request uses 3.
 */
namespace Brirarel.Util
{
    public enum ActivityResultCode
    {
        RatingEmailRequestCode = 3
    }
}
