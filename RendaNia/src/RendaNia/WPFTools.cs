/*
 * Static WPF helpers that load images and icons from file paths, render a visual into a bitmap
 * wrapped in an Image, and search the visual tree for the first child of a given type.
 */
namespace RendaNia
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class WPFTools
    {
        /// <summary>
        /// Returns null when the file does not exist. A relative path is made absolute first,
        /// since new Uri needs an absolute one.
        /// </summary>
        public static Image LoadImageFromFile(string file)
        {
            if (System.IO.File.Exists(file))
            {
                Image img = new Image();
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new Uri(System.IO.Path.GetFullPath(file));
                bi3.EndInit();
                img.Source = bi3;

                return img;
            }

            return null;
        }

        /// <summary>
        /// Loads the same way as LoadImageFromFile but returns the BitmapImage itself, and null
        /// when the file does not exist.
        /// </summary>
        public static BitmapImage LoadBitmapImageFromFile(string file)
        {
            if (System.IO.File.Exists(file))
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new Uri(System.IO.Path.GetFullPath(file));
                bi3.EndInit();

                return bi3;
            }

            return null;
        }

        /// <summary>
        /// Accepts relative or absolute URIs; any exception thrown while creating the frame is
        /// caught and turned into a null result.
        /// </summary>
        public static BitmapFrame LoadIconFromFile(string file)
        {
            Uri myUri = new Uri(file, UriKind.RelativeOrAbsolute);
            BitmapFrame ico = null;
            try
            {
                ico = BitmapFrame.Create(myUri);
            }
            catch (Exception)
            {
                return null;
            }

            return ico;
        }


        /// <summary>
        /// The pixel size scales the descendant bounds from 96 units per inch to the requested DPI
        /// and rounds up: bounds of 200 by 100 at 144 DPI give 300 by 150 pixels, and 100.2 units
        /// at 96 DPI become 101 pixels.
        /// </summary>
        public static Image RendeUIComponentAsImage(Visual Component, double dDpiX, double dDpiY)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(Component);
            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                (int)Math.Ceiling((bounds.Width) * (dDpiX / 96)),
                (int)Math.Ceiling((bounds.Height) * (dDpiY / 96)),
                dDpiX, dDpiY,
                PixelFormats.Default);

            DrawingVisual rectangleVisual = new DrawingVisual();
            using (DrawingContext dc = rectangleVisual.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(Component);
                // Painting the component through a VisualBrush into a rectangle at the origin
                // places its content from pixel zero, whatever offset its bounds have.
                dc.DrawRectangle(vb, null, new Rect(new Point(), bounds.Size));
            }

            bitmap.Render(rectangleVisual);

            return new Image() { Source = bitmap };
        }

        /// <summary>
        /// Depth-first search: each child is tested before its own descendants and before later
        /// siblings, and the first match in that order is returned; a null input or no match gives
        /// null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childItem = FindVisualChild<T>(child);

                    if (childItem != null)
                    {
                        return childItem;
                    }
                }
            }

            return null;
        }

    }
}
