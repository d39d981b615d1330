/*
 * A plain width and height pair, serializable, with a parameterless constructor alongside the
 * two-value one.
 */
namespace Core.Helpers.Storage
{
    [System.Serializable]
    public class Resolution
    {
        public int Width;
        public int Height;

        public Resolution(int w, int h)
        {
            Width = w;
            Height = h;
        }

        public Resolution()
        {
        }
    }
}
