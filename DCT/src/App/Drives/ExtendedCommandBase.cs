using System;
using System.Windows;

namespace App.Drives
{
    /// <summary>
    /// Adds the file, port, monitor, root group and backup options on top of the timeout and log
    /// file options.
    /// </summary>
    public abstract class ExtendedCommandBase : TimedCommandBase
    {
        /// <summary>
        /// Input for file to open
        /// </summary>
        protected string Filter = string.Empty;

        /// <summary>
        /// Monitor (screen number) to run the tool on
        /// </summary>
        protected string Prefix = string.Empty;


        /// <summary>
        /// When open the file in tool, always move to root group 
        /// or keep the last used group (active) 
        /// </summary>
        protected string Title = Constants.STRING_OPEN_PAR_FILE_OPTION_ROOT;

        /// <summary>
        /// Backup file location
        /// </summary>
        protected string Notes = string.Empty;

        /// <summary>
        /// Defalt port number 
        /// </summary>
        protected int Limit = 9997;
        public ExtendedCommandBase(string name, string description, string help) : base(name, description, help)
        {
        }
        /// <summary>
        /// Fills the option set.
        /// </summary>
        protected override void FillOptionSet()
        {
            // Called first so -t and -timeoutlogfile are registered and the startup timer is
            // running before these options are added.
            base.FillOptionSet();
            base.AddOption("-f", "-f: Required, drive file with .par, .dpd or .dfd extension", SetFileOption);
            base.AddOption("-p", "-p: Optional, port number. Default 9997.", SetPortOption);
            base.AddOption("-m", "-m: Optional, which monitor (screen number) to run the tool on. Default is main screen.", SetMonitorOption);
            base.AddOption("-c", $"-c: Optional, use '{Constants.STRING_OPEN_PAR_FILE_OPTION_ACTIVE}' or '{Constants.STRING_OPEN_PAR_FILE_OPTION_ROOT}' group as display root group.", SetRootGroupOption);
            base.AddOption("-backup", "-backup: Optional, backup file location", SetBackupOption);
        }

    #region Events

        /// <summary>
        /// Sets the file option.
        /// </summary>
        /// <param name="value">The file.</param>  
        private void SetFileOption(string value)
        {
            // Stored as given; the extension named in the help text is not checked here.
            Filter = value;
        }

        private void SetPortOption(string value)
        {
            // A value that does not parse sets Limit to 0, not back to the default of 9997.
            Int32.TryParse(value, out Limit);
        }

        /// <summary>
        /// Sets the monitor option.
        /// </summary>
        /// <param name="value">The monitor.</param>
        private void SetMonitorOption(string value)
        {
            Prefix = value;
        }

        /// <summary>
        /// Sets the file opening root group option
        /// </summary>
        /// <param name="value">The root group option.</param>
        private void SetRootGroupOption(string value)
        {
            // Any string is accepted; the help text names the active and root group constants as
            // the expected values.
            Title = value;
        }

        /// <summary>
        /// Sets the backup file location
        /// </summary>
        /// <param name="value">The backup file location.</param>
        private void SetBackupOption(string value)
        {
            Notes = value;
        }

    #endregion
    }
}
