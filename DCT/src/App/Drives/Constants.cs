namespace App.Drives
{
    /// <summary>
    /// Values of the command-line option -c: which group a drive file shows as its display root.
    /// </summary>
    internal static class Constants
    {
        public const string STRING_OPEN_PAR_FILE_OPTION_ACTIVE = "active";
        public const string STRING_OPEN_PAR_FILE_OPTION_ROOT = "root";
    }
}
