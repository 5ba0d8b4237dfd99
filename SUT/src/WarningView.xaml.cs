namespace App
{
    using System;
    using System.ComponentModel;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for WarningView.xaml
    /// </summary>
    public partial class WarningView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WarningView"/> class.
        /// </summary>
        public WarningView()
        {
            this.InitializeComponent();
            // The image path is built from the application base directory, so the file must sit in
            // a Resources folder beside the executable.
            this.warningImage.Source = (ImageSource)IconLoader.Convert(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources\\Warning.png"));
            // The control binds to itself, so WarningText, DisableWarningText and DontShowThisView
            // are read from this instance.
            this.DataContext = this;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.WarningView_IsVisibleChanged);
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets a value indicating whether the warning should not be shown again.
        /// </summary>
        public bool DontShowThisView
        {
            set
            {
                // Not showing this view again turns the review page off in the general options.
                AppInfo.Settings.GeneralOptions.ShowReviewPage = !value;
            }

            get
            {
                return !AppInfo.Settings.GeneralOptions.ShowReviewPage;
            }
        }

        /// <summary>
        /// Gets the warning text to show.
        /// </summary>
        public string WarningText
        {
            get { return AppInfo.ResourceStrings.GetString("OpenVideo_HDCP_Version_Warning"); }
        }

        /// <summary>
        /// Gets the disable warning text to show.
        /// </summary>
        public string DisableWarningText
        {
            get { return AppInfo.ResourceStrings.GetString("OpenVideo_DisableMessage"); }
        }

        /// <summary>
        /// The setting can change while the view is hidden, so each show or hide re-reads it and
        /// refreshes the checkbox.
        /// </summary>
        private void WarningView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("DontShowThisView"));
            }
        }
    }
}
