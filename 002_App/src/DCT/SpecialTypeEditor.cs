using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using GalbeVan;

namespace DCT
{
    /// <summary>
    /// Modal editor of a special-type value (a structure the drive defines): shows the value as
    /// the drive's format gives it and lets the user edit its bytes as hex. OK writes the edited
    /// bytes into the array given, which keeps its length; Cancel leaves it as it was.
    /// </summary>
    public class SpecialTypeEditor : Window
    {
        private byte[] m_value;
        private int m_iecType;
        private string m_specialFormat;
        private Drive m_drive;
        private TextBlock m_formatted = new TextBlock();
        private TextBox m_bytes = new TextBox();

        public SpecialTypeEditor(ref byte[] value, int iecType, string specialFormat, Drive drive, Item item)
        {
            m_value = value;
            m_iecType = iecType;
            m_specialFormat = specialFormat;
            m_drive = drive;

            Title = item.ItemName;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Owner = Application.Current.MainWindow;

            m_bytes.MinWidth = 250;
            m_bytes.Margin = new Thickness(5);
            m_bytes.Text = BitConverter.ToString(m_value).Replace("-", " ");
            m_bytes.TextChanged += (s, e) => ShowFormatted();
            m_formatted.Margin = new Thickness(5);

            Button ok = new Button();
            ok.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0146");
            ok.IsDefault = true;
            ok.MinWidth = 70;
            ok.Margin = new Thickness(5);
            ok.Click += new RoutedEventHandler(ok_Click);
            Button cancel = new Button();
            cancel.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0349");
            cancel.IsCancel = true;
            cancel.MinWidth = 70;
            cancel.Margin = new Thickness(5);

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            StackPanel panel = new StackPanel();
            panel.Children.Add(m_formatted);
            panel.Children.Add(m_bytes);
            panel.Children.Add(buttons);
            Content = panel;

            ShowFormatted();
        }

        /// <summary>
        /// The bytes typed, or null when the text is not exactly as many hex bytes as the value has.
        /// </summary>
        private byte[] ParseBytes()
        {
            string[] parts = m_bytes.Text.Split(new char[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != m_value.Length)
                return null;

            byte[] bytes = new byte[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!byte.TryParse(parts[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                    return null;
            }
            return bytes;
        }

        private void ShowFormatted()
        {
            byte[] bytes = ParseBytes();
            SpecialDataTypeFormatInfo info = null;

            if (bytes != null && m_drive != null && m_drive.SDTFormatManager != null)
                info = m_drive.SDTFormatManager.GetSpecialDataTypeFormatInformation(m_iecType);

            m_formatted.Text = info == null ? string.Empty : info.GetFormattedValue(bytes, m_specialFormat);
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            byte[] bytes = ParseBytes();
            if (bytes == null)
            {
                m_bytes.Focus();
                return;
            }

            Array.Copy(bytes, m_value, bytes.Length);
            DialogResult = true;
        }
    }
}
