using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App
{
    /// <summary>
    /// Images and icons read from files beside the program; a missing or unreadable file gives
    /// null.
    /// </summary>
    public static class IconLoader
    {
        public static BitmapFrame Load(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                using (FileStream stream = File.OpenRead(path))
                {
                    return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static ImageSource LoadImage(string path)
        {
            return Load(path);
        }

        public static ImageSource LoadIcon(string path)
        {
            return Load(path);
        }

        public static object Convert(string path)
        {
            return Load(path);
        }
    }
}
