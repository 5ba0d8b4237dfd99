namespace Utils.Adapter.GUI.Trending.Base.Renderer
{
    /// <summary>
    /// Hands out line colours (packed ARGB) in turn, starting again after the last.
    /// </summary>
    public class ColorPalette
    {
        private static readonly int[] Colors =
        {
            unchecked((int)0xFFE41A1C), unchecked((int)0xFF377EB8), unchecked((int)0xFF4DAF4A), unchecked((int)0xFF984EA3),
            unchecked((int)0xFFFF7F00), unchecked((int)0xFFA65628), unchecked((int)0xFFF781BF), unchecked((int)0xFF17BECF),
            unchecked((int)0xFF7F7F7F), unchecked((int)0xFFBCBD22)
        };

        private readonly object sync = new object();
        private int next;

        public int NextColor()
        {
            lock (sync)
            {
                int color = Colors[next];
                next = (next + 1) % Colors.Length;
                return color;
            }
        }
    }
}
