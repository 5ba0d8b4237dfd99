using MultiMonitor.Resources;

namespace App.Drives
{
    /// <summary>
    /// The application as the multi-monitoring parts reach it: DCT's options and the texts of the
    /// selected language.
    /// </summary>
    internal static class AppHost
    {
        public static readonly TextSource Localizer = new TextSource();

        public static DCT.Settings.Options Options
        {
            get { return DCT.App.Options; }
        }

        /// <summary>
        /// Texts by their language-file ID; Current holds the multi-monitoring texts.
        /// </summary>
        internal class TextSource
        {
            private readonly IStrings current = new Strings();

            public IStrings Current
            {
                get { return current; }
            }

            public string Translate(string id)
            {
                return DCT.App.Language.GetValueFromLanguageFileByID(id);
            }

            public string GetLocalizedString(string id)
            {
                return Translate(id);
            }
        }
    }
}
