/*
 * Shared font size constants. Each name ends with its value; for example, Title24 is 24.
 */
namespace Core.Helpers.GUI.Styles {
  public static class FontSizes {
    public const double Title24 = 24;
    public const double Title30 = 30;
    public const double Basic16 = 16;
    public const double Small14 = 14;
    public const double Small12 = 12;
    public const double Small10 = 10;
  }
}
