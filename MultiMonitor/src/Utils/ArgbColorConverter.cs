using System.Windows.Media;

namespace MultiMonitor.Utils
{
    /// <summary>
    /// Packed ARGB colours (as the palettes and signals keep them) as WPF colours.
    /// </summary>
    public static class ArgbColorConverter
    {
        public static Color ToColor(int argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
