namespace App {
    
    
    static public class WpfDrawingConversions {
        
        
        static public System.Drawing.SolidBrush ToSolidBrush(this System.Windows.Media.Color color)
        {
            
            System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(WpfDrawingConversions.ToDrawingColor(color));
            
            return brush;
        }
        
        static public System.Drawing.Color ToDrawingColor(this System.Windows.Media.Color color)
        {
            
            System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            
            return drawingColor;
        }
        
        static public int ToArgb(System.Windows.Media.Color color)
        {
            
            System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            
            return drawingColor.ToArgb();
        }
        
        static public System.Drawing.Pen ToDrawingPen(this System.Windows.Media.Pen pen)
        {
            
            System.Windows.Media.SolidColorBrush brush = (pen.Brush as System.Windows.Media.SolidColorBrush) ?? System.Windows.Media.Brushes.Black;
            
            System.Drawing.Color drawingColor = WpfDrawingConversions.ToDrawingColor(brush.Color);
            
            System.Drawing.Pen drawingPen = new System.Drawing.Pen(drawingColor, (float)(pen.Thickness));
            
            return drawingPen;
        }
        
        static public System.Drawing.PointF ToPointF(this System.Windows.Point point)
        {
            
            return new System.Drawing.PointF((float)(point.X), (float)(point.Y));
        }
        
        static public System.Drawing.Point ToPoint(this System.Windows.Point point)
        {
            
            return new System.Drawing.Point(System.Convert.ToInt32(System.Math.Round(point.X)), System.Convert.ToInt32(System.Math.Round(point.Y)));
        }
        
        static public System.Windows.Media.Color ToMediaColor(this System.Drawing.Color color)
        {
            
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
    
    public class ImageLoader {
        
        public ImageLoader() {
        }
        
        static public System.Windows.Controls.Image LoadImage(string filePath)
        {
            
            if (System.IO.File.Exists(filePath))
            {
                
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                
                System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
                
                bitmap.BeginInit();
                
                bitmap.UriSource = new System.Uri(System.IO.Path.GetFullPath(filePath));
                
                bitmap.EndInit();
                
                image.Source = bitmap;
                
                return image;
            }
            return null;
        }
        
        static public System.Windows.Media.Imaging.BitmapImage LoadBitmapImage(string filePath)
        {
            
            if (System.IO.File.Exists(filePath))
            {
                
                System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
                
                bitmap.BeginInit();
                
                bitmap.UriSource = new System.Uri(System.IO.Path.GetFullPath(filePath));
                
                bitmap.EndInit();
                
                return bitmap;
            }
            return null;
        }
        
        static public System.Windows.Media.Imaging.BitmapFrame LoadBitmapFrame(string filePath)
        {
            
            System.Uri uri = new System.Uri(filePath, (System.UriKind)ConstantTable.GetInt(2868));
            
            System.Windows.Media.Imaging.BitmapFrame frame = null;
            
            try
            {
                
                frame = System.Windows.Media.Imaging.BitmapFrame.Create(uri);
            }
            catch (System.Exception)
            {
                
                return null;
            }
            
            return frame;
        }
        
        static public System.Windows.Controls.Image RenderVisualToImage(System.Windows.Media.Visual v, double pngWidth, double pngHeight)
        {
            
            System.Windows.Rect bounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(v);
            
            System.Windows.Media.Imaging.RenderTargetBitmap target = new System.Windows.Media.Imaging.RenderTargetBitmap((int)(System.Math.Ceiling(bounds.Width * (pngWidth / ConstantTable.GetDouble(2872)))), (int)(System.Math.Ceiling(bounds.Height * (pngHeight / ConstantTable.GetDouble(2880)))), pngWidth, pngHeight, System.Windows.Media.PixelFormats.Pbgra32);
            
            System.Windows.Media.DrawingVisual dropShadowVisual = new System.Windows.Media.DrawingVisual();
            
            using (System.Windows.Media.DrawingContext drawingContext = dropShadowVisual.RenderOpen())
            {
                System.Windows.Media.VisualBrush brush = new System.Windows.Media.VisualBrush(v);
                drawingContext.DrawRectangle(brush, null, new System.Windows.Rect(default(System.Windows.Point), bounds.Size));
            }
            target.Render(dropShadowVisual);
            
            System.Windows.Controls.Image imageCtl = new System.Windows.Controls.Image();
            
            imageCtl.Source = target;
            
            return imageCtl;
        }
        
        static public T FindVisualChild<T>(System.Windows.DependencyObject parent) where T : System.Windows.DependencyObject {
            
            if ((null != (object)parent))
            {
                
                int i = ConstantTable.GetInt(2888);
                
                for (
                ; (i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent)); 
                i = (i + ConstantTable.GetInt(2892)))
                {
                    
                    System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                    
                    if (((null != (object)child) 
                                && (child is T)))
                    {
                        
                        return ((T)(object)child);
                    }
                    
                    T childOfChild = ImageLoader.FindVisualChild<T>(child);
                    
                    if ((null != (object)childOfChild))
                    {
                        
                        return childOfChild;
                    }
                }
            }
            return default(T);
        }
    }
}
