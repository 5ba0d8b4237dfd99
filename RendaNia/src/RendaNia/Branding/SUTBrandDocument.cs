/*
 * Describes the application's look and feel as window options and image locations, held as Window
 * and Image elements in the inherited lists m_windows and m_images. CreateNewBrandDocument fills
 * those lists with built-in defaults and then hands them, with a root comment, to the inherited
 * CreateNewBrandDocument(string); ReadSettingsFromBrandDocument loads them from a file instead.
 * After either, SetWindowStyle, GetImage and GetWindowSetting look values up through
 * GetOptionValue by element kind, element name and option name. Window options refer to images by
 * image name, so a window's "icon" value must equal the name of an Image element. Relative image
 * locations are resolved against m_baseDirectory.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RendaNia.Branding
{
    public class SUTBrandDocument : BrandDocument
    {
        #region variables
        /// <summary>
        /// Written as the default title of the main window.
        /// </summary>
        private const string m_name = "Loader";
        /// <summary>
        /// Root comment passed to the inherited CreateNewBrandDocument(string) when a default
        /// document is created.
        /// </summary>
        private const string m_rootComment = "This file contains definitions for custom look & feel of the application.";
                
        #endregion

        #region types

        /// <summary>
        /// SetWindowStyle and GetWindowSetting lowercase these names to find window elements, so
        /// each member must match a window name built in BuildWindows ("main", "event").
        /// </summary>
        public enum Windows
        {
            MAIN,
            EVENT
        }

        /// <summary>
        /// Lowercased, these names become option names; TEXT is not written by either default
        /// window, so what a lookup of it returns depends on GetOptionValue.
        /// </summary>
        public enum WindowSettings
        {
            TITLE,
            WIDTH,
            HEIGHT,
            STARTMAXIMIZED,
            TEXT,
            FONT
        }

        /// <summary>
        /// GetImage passes a member's name to ParseElementVariables to get the element type,
        /// element name and option name to look up; GetImageType maps a short image name back onto
        /// a member.
        /// </summary>
        public enum Images
        {
            UNDEFINED,
            WINDOW_MAIN_ICON,
            WINDOW_MAIN_LOGO,
            WINDOW_EVENT_ICON,
            IMAGE_ERROR_ICON,
            IMAGE_WARNING_ICON,
            IMAGE_MESSAGE_ICON,
            IMAGE_CLEAR_ICON,
            IMAGE_SAVE_FILE_ICON
        }

        #endregion

        #region methods

        public SUTBrandDocument() : base()
        {
        }

        /// <summary>
        /// Windows are built before images; any failure is rethrown as a plain Exception carrying
        /// only the inner message.
        /// </summary>
        private void BuildBrandDocument()
        {
            try
            {
                this.BuildWindows();
                this.BuildImages();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to build new brand document structure. Reason: " + ex.Message);
            }
        }

        private void BuildWindows()
        {
            try
            {
                // The main window is added first, so it precedes the event window in m_windows.
                m_windows.Add(BuildMainWindow());
                m_windows.Add(BuildEventWindow());
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to build windows. Reason: " + ex.Message);
            }
        }

        private Window BuildMainWindow()
        {
            Window window = null;
            Option o = null;
            
            // "main" must equal Windows.MAIN lowercased for SetWindowStyle to find this element.
            window = new Window("main");

            // The value is an image name, not a path; SetWindowStyle looks up the "location" of
            // the image named "application_icon" built in BuildImages.
            o = new Option("icon", "application_icon");
            window.AddElement(o);

            o = new Option("title", m_name);
            window.AddElement(o);

            o = new Option("logo", "application_logo");
            window.AddElement(o);

            // Sizes are stored as strings and parsed with Double.TryParse in SetWindowStyle.
            o = new Option("width", "640");
            window.AddElement(o);

            o = new Option("height", "480");
            window.AddElement(o);

            // "0" leaves the window state as it is; only "1" maximizes.
            o = new Option("startmaximized", "0");
            window.AddElement(o);

            return window;
        }

        private Window BuildEventWindow()
        {
            Window window = null;
            Option o = null;

            // "event" must equal Windows.EVENT lowercased.
            window = new Window("event");

            o = new Option("icon", "application_icon");
            window.AddElement(o);

            o = new Option("title", "Event Reporting");
            window.AddElement(o);

            o = new Option("width", "640");
            window.AddElement(o);

            o = new Option("height", "480");
            window.AddElement(o);

            o = new Option("startmaximized", "0");
            window.AddElement(o);

            // Only the event window sets a font; SetWindowStyle converts it with
            // FontFamilyConverter.
            o = new Option("font", "Times New Roman");
            window.AddElement(o);

            return window;
        }

        private void BuildImages()
        {
            try
            {
                Image image = null;
                Option o = null;

                // Windows
                image = new Image("application_icon");
                // The location is plain concatenation, so m_baseDirectory must end with a
                // separator: "C:\App\" + "Images\SUTlogo.ico" gives "C:\App\Images\SUTlogo.ico".
                o = new Option("location", m_baseDirectory + "Images\\SUTlogo.ico");
                image.AddElement(o);
                m_images.Add(image);

                image = new Image("application_logo");
                o = new Option("location", m_baseDirectory + "Images\\welvovia_logo.png");
                image.AddElement(o);
                m_images.Add(image);

                // Toolbar icons
                image = new Image("save_all_icon");
                // These image names are the keys window options and GetImage lookups refer to.
                o = new Option("location", m_baseDirectory + "Images\\save_all.png");
                image.AddElement(o);
                m_images.Add(image);

                image = new Image("exit_icon");
                o = new Option("location", m_baseDirectory + "Images\\remove.png");
                image.AddElement(o);
                m_images.Add(image);

                image = new Image("error_icon");
                o = new Option("location", m_baseDirectory + "Images\\msg_error.png");
                image.AddElement(o);
                m_images.Add(image);

                image = new Image("warning_icon");
                o = new Option("location", m_baseDirectory + "Images\\msg_warning.png");
                image.AddElement(o);
                m_images.Add(image);

                image = new Image("message_icon");
                o = new Option("location", m_baseDirectory + "Images\\msg_info.png");
                image.AddElement(o);
                m_images.Add(image);

                // Event Reporting
                image = new Image("save_file_icon");
                o = new Option("location", m_baseDirectory + "Images\\save.png");
                image.AddElement(o);
                m_images.Add(image);

                image = new Image("clear_icon");
                o = new Option("location", m_baseDirectory + "Images\\clear.png");
                image.AddElement(o);
                m_images.Add(image);

            }
            catch (Exception ex)
            {
                throw new Exception("Failed to build DCT images. Reason: " + ex.Message);
            }
        }

        private void BuildColorSets()
        {
        }

        private void ResetVariables(ref string s1, ref string s2, ref string s3, ref string s4)
        {
            s1 = string.Empty;
            s2 = string.Empty;
            s3 = string.Empty;
            s4 = string.Empty;
        }

        /// <summary>
        /// Lists must be filled before the inherited call writes them; each call appends another
        /// full set of windows and images to the same lists.
        /// </summary>
        public void CreateNewBrandDocument()
        {
            try
            {
                BuildBrandDocument();
                CreateNewBrandDocument(m_rootComment);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create new brand document. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads settings of the Loader document type; a failure is rethrown with only its message.
        /// </summary>
        public void ReadSettingsFromBrandDocument()
        {
            try
            {
                ReadSettingsFromFile(BrandDocumentType.Loader);
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads six options for one window; any option whose value is empty leaves the matching
        /// window property unchanged. A parse or load failure stops at that point, so settings
        /// applied before it stay applied.
        /// </summary>
        public void SetWindowStyle(Windows windowType, System.Windows.Window window)
        {
            try
            {
                string icon = string.Empty;
                string title = string.Empty;
                string width = string.Empty;
                string height = string.Empty;
                string font = string.Empty;
                string startmax = string.Empty;

                // Windows.MAIN becomes "main", so these lookups read the element built by
                // BuildMainWindow.
                icon        = GetOptionValue("window", windowType.ToString().ToLower(), "icon");
                title       = GetOptionValue("window", windowType.ToString().ToLower(), "title");
                width       = GetOptionValue("window", windowType.ToString().ToLower(), "width");
                height      = GetOptionValue("window", windowType.ToString().ToLower(), "height");
                font        = GetOptionValue("window", windowType.ToString().ToLower(), "font");
                startmax    = GetOptionValue("window", windowType.ToString().ToLower(), "startmaximized");

                if (!icon.Equals(string.Empty))
                {
                    // The icon option holds an image name; this second lookup turns it into that
                    // image's location.
                    string imagePath = GetOptionValue("image", icon, "location");

                    // Rooted locations are used as stored; relative ones are prefixed with
                    // m_baseDirectory.
                    if (!Path.IsPathRooted(imagePath))
                    {
                        imagePath = m_baseDirectory + imagePath;
                    }

                    // BitmapFrame.Create loads the icon here; a missing or unreadable file throws
                    // and is wrapped by the outer catch.
                    Uri ico = new Uri(imagePath, UriKind.RelativeOrAbsolute);
                    window.Icon = BitmapFrame.Create(ico);
                }

                if (!title.Equals(string.Empty))
                {
                    window.Title = title;
                }

                if (!width.Equals(string.Empty))
                {
                    double w = 0;
                    // "640" parses to 640.0; a non-numeric value throws, so height, font and
                    // maximize are not applied.
                    if (!Double.TryParse(width, out w))
                    {
                        throw new Exception("Failed to parse width.");
                    }
                    window.Width = w;
                }

                if (!height.Equals(string.Empty))
                {
                    double h = 0;
                    if (!Double.TryParse(height, out h))
                    {
                        throw new Exception("Failed to parse height.");
                    }
                    window.Height = h;
                }

                if (!font.Equals(string.Empty))
                {
                    FontFamilyConverter ffc = new FontFamilyConverter();
                    // A name such as "Times New Roman" is converted to a FontFamily.
                    FontFamily family = (FontFamily)ffc.ConvertFromString(font);
                    window.FontFamily = family;
                }

                if (!startmax.Equals(string.Empty))
                {
                    // Only the exact string "1" maximizes; "0", "true" or any other value leaves
                    // the state unchanged.
                    if (startmax.Equals("1"))
                    {
                        window.WindowState = WindowState.Maximized;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to set window style. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns null when no location is stored or the file does not exist; other failures are
        /// rethrown wrapped.
        /// </summary>
        public BitmapImage GetImage(Images image)
        {
            try
            {
                string elementType = string.Empty;
                string optionType = string.Empty;
                string valueType = string.Empty;

                ParseElementVariables(image.ToString(), 
                    ref elementType, 
                    ref optionType, 
                    ref valueType);

                string imagePath = string.Empty;

                // For non-image element types the first lookup yields an image name (as a window's
                // icon option does), and the second resolves that image's location.
                if (!elementType.Equals("image"))
                {
                    string s = GetOptionValue(elementType, optionType, valueType);
                    imagePath = GetOptionValue("image", s, "location");
                }
                else
                {
                    imagePath = GetOptionValue("image", optionType, "location");
                }

                if (imagePath.Equals(string.Empty))
                {
                    return null;
                }

                if(!Path.IsPathRooted(imagePath))
                {
                    imagePath = m_baseDirectory + imagePath;
                }

                // A missing file gives null rather than an exception, so callers must handle null.
                if (File.Exists(imagePath))
                {
                    BitmapImage myBitmapImage = new BitmapImage();
                    // UriSource must be set between BeginInit and EndInit; new Uri needs an
                    // absolute path, which holds when m_baseDirectory is absolute.
                    myBitmapImage.BeginInit();
                    myBitmapImage.UriSource = new Uri(imagePath);
                    myBitmapImage.EndInit();

                    return myBitmapImage;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get image. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the first member, in declaration order, whose name contains the uppercased
        /// input: "save_file_icon" gives IMAGE_SAVE_FILE_ICON, "icon" gives WINDOW_MAIN_ICON, and
        /// an empty string gives UNDEFINED. No match also gives UNDEFINED.
        /// </summary>
        public Images GetImageType(string imageName)
        {
            Images i = Images.UNDEFINED;

            foreach (string s in Enum.GetNames(typeof(Images)))
            {
                if (s.Contains(imageName.ToUpper()))
                {
                    i = (Images)Enum.Parse(typeof(Images), s);
                    break;
                }
            }

            return i;
        }

        /// <summary>
        /// For example (EVENT, FONT) looks up ("window", "event", "font"), which is "Times New
        /// Roman" in the default document.
        /// </summary>
        public string GetWindowSetting(Windows window, WindowSettings setting)
        {
            try
            {
                string s = string.Empty;
                s = GetOptionValue("window", window.ToString().ToLower(), setting.ToString().ToLower());

                return s;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get window setting. Reason: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Collects the value of every child of each color set whose name equals the argument
        /// exactly; several sets with that name are concatenated, no match gives an empty list, and
        /// a child that is not an Option throws InvalidCastException.
        /// </summary>
        public System.Collections.Generic.List<string> GetColors(string name)
        {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

            foreach (BrandDocumentElement el in m_colorsets)
            {
                if (el.Name.Equals(name))
                {
                    foreach (BrandDocumentElement child in el.Children)
                    {
                        list.Add(((Option)child).Value);
                    }
                }
            }

            return list;
        }

        #endregion
    }
}
