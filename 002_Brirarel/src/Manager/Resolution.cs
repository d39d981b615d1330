/*
 * Serializable width and height pair, marked obsolete and kept for compatibility, with both values
 * set by the constructor.
 */
using System;

namespace Manager
{
    [Serializable]
    [Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public class Resolution
    {
        public int Width;
        public int Height;

        public Resolution(int w, int h)
        {
            Width = w;
            Height = h;
        }
    }
}
