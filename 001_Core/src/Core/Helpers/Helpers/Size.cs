namespace Core.Helpers.Helpers
{
    /// <summary>
    /// Width and height in pixels (frames, cells, screens).
    /// </summary>
    public struct Size
    {
        public static readonly Size Empty = new Size(0, 0);

        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}
