/*
 * Base for drive commands: four options route their text into the Host, ProfileName, Address and
 * Port fields, which subclasses read when they run.
 */
using RENBERA.Services.CLI;

namespace App.Drives
{
    public abstract class DriveCommandBase : CLICommandBase
    {
        /// <summary>
        /// Host starts as Messages.INVALID and the others as empty or zero, so an option not given
        /// keeps these defaults.
        /// </summary>
        protected string Host = Messages.INVALID;
        protected string ProfileName = string.Empty;
        protected string Address = string.Empty;
        protected int Port = 0;
        public DriveCommandBase(string name, string description, string usage)
            : base(name, description, usage) { }

        protected override void FillOptionSet()
        {
            AddOption(Messages.TIMEOUT, Messages.TIMEOUT_OPT, Set_Port);
            AddOption(Messages.HOST, Messages.HOST_OPT, Set_Address);
            AddOption(Messages.PORT, Messages.PORT_OPT, Set_Host);
            AddOption(Messages.MODULE, Messages.MODULE_OPT, Set_ProfileName);
        }

        private void Set_Port(string s)
        {
            // TryParse writes 0 into Port on failure, so "abc" gives 0 and "502" gives 502.
            int.TryParse(s, out Port);
        }

        private void Set_Address(string s)
        {
            Address = s;
        }

        private void Set_Host(string s)
        {
            Host = s;
        }

        private void Set_ProfileName(string s)
        {
            ProfileName = s;
        }
    }
}
