namespace Common.Helpers
{
    /// <summary>
    /// Frame size in pixels asked of the server.
    /// </summary>
    public class CustomSize
    {
        public CustomSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}
