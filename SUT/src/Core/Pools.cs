using System.Resources;

namespace App
{
    /// <summary>
    /// The numbers of SUT's hidden table. The table is not in this assembly, so every read throws
    /// MissingManifestResourceException.
    /// </summary>
    internal static class IntConstants
    {
        internal static int Get(int position)
        {
            throw new MissingManifestResourceException("The constant table of SUT is not available (value " + position + ").");
        }

        internal static long GetLong(int position)
        {
            throw new MissingManifestResourceException("The constant table of SUT is not available (value " + position + ").");
        }
    }

    /// <summary>
    /// The strings of SUT: Get reads the hidden string table (not in the repository, so it fails);
    /// the named texts come from the language table under their own names.
    /// </summary>
    internal static class ResourceStrings
    {
        internal static string Get(int position)
        {
            throw new MissingManifestResourceException("The string table of SUT is not available (string " + position + ").");
        }

        internal static string MailSubject
        {
            get { return LanguageTable.Current.GetString("MailSubject"); }
        }

        internal static string MailBody
        {
            get { return LanguageTable.Current.GetString("MailBody"); }
        }

        internal static string EMailSubject
        {
            get { return LanguageTable.Current.GetString("EMailSubject"); }
        }

        internal static string IconFileName
        {
            get { return LanguageTable.Current.GetString("IconFileName"); }
        }

        internal static string StepNotFound
        {
            get { return LanguageTable.Current.GetString("StepNotFound"); }
        }

        internal static string NoFilesFound
        {
            get { return LanguageTable.Current.GetString("NoFilesFound"); }
        }
    }
}
