using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using RendaNia.EventReporting;

namespace RendaNia.UIComponents
{
    /// <summary>
    /// Message box in the application's look: the message icon comes from the Images folder of
    /// the application, the buttons follow MessageBoxButton.
    /// </summary>
    public class CustomMessageBox : System.Windows.Window
    {
        private MessageBoxResult m_result;

        private CustomMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            Title = caption;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            MinWidth = 250;
            MaxWidth = 600;

            // Closing the window without a button gives the answer of its cancel button.
            m_result = (button == MessageBoxButton.OK) ? MessageBoxResult.OK :
                       (button == MessageBoxButton.YesNo) ? MessageBoxResult.No : MessageBoxResult.Cancel;

            DockPanel panel = new DockPanel();
            panel.Margin = new Thickness(10);

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Margin = new Thickness(0, 10, 0, 0);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);

            switch (button)
            {
                case MessageBoxButton.OK:
                    AddButton(buttons, "OK", MessageBoxResult.OK, true, true);
                    break;
                case MessageBoxButton.OKCancel:
                    AddButton(buttons, "OK", MessageBoxResult.OK, true, false);
                    AddButton(buttons, "Cancel", MessageBoxResult.Cancel, false, true);
                    break;
                case MessageBoxButton.YesNo:
                    AddButton(buttons, "Yes", MessageBoxResult.Yes, true, false);
                    AddButton(buttons, "No", MessageBoxResult.No, false, false);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddButton(buttons, "Yes", MessageBoxResult.Yes, true, false);
                    AddButton(buttons, "No", MessageBoxResult.No, false, false);
                    AddButton(buttons, "Cancel", MessageBoxResult.Cancel, false, true);
                    break;
            }

            string imageFile = GetImageFile(image);
            if (imageFile != null)
            {
                BitmapFrame icon = WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, imageFile));
                if (icon != null)
                {
                    System.Windows.Controls.Image picture = new System.Windows.Controls.Image();
                    picture.Source = icon;
                    picture.Width = 32;
                    picture.Height = 32;
                    picture.VerticalAlignment = VerticalAlignment.Top;
                    picture.Margin = new Thickness(0, 0, 10, 0);
                    DockPanel.SetDock(picture, Dock.Left);
                    panel.Children.Add(picture);
                }
                else
                {
                    EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("MB1"), DCTEvent.EventType.SessionDebug));
                }
            }

            TextBlock message = new TextBlock();
            message.Text = text;
            message.TextWrapping = TextWrapping.Wrap;
            message.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(message);

            Content = panel;
        }

        private void AddButton(StackPanel buttons, string text, MessageBoxResult result, bool isDefault, bool isCancel)
        {
            Button b = new Button();
            b.Content = text;
            b.MinWidth = 75;
            b.Margin = new Thickness(5, 0, 0, 0);
            b.IsDefault = isDefault;
            b.IsCancel = isCancel;
            b.Click += delegate(object sender, RoutedEventArgs e)
            {
                m_result = result;
                Close();
            };
            buttons.Children.Add(b);
        }

        private static string GetImageFile(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Error:
                    return "Images\\msg_error.png";
                case MessageBoxImage.Warning:
                    return "Images\\msg_warning.png";
                case MessageBoxImage.Information:
                case MessageBoxImage.Question:
                    return "Images\\msg_info.png";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Shows the message box modally over owner (centred on the screen when owner is null
        /// or not shown) and returns the button the user chose.
        /// </summary>
        public static MessageBoxResult Show(System.Windows.Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            CustomMessageBox box = new CustomMessageBox(text, caption, button, image);
            if (owner != null && owner.IsVisible)
            {
                box.Owner = owner;
                box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            box.ShowDialog();
            return box.m_result;
        }

        /// <summary>
        /// Shows the message box without an owner.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return Show(null, text, caption, button, image);
        }
    }
}
