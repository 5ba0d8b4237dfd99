using System;

namespace App
{
    /// <summary>
    /// Wording of messages: translation through the language table and clean-up of exception text.
    /// </summary>
    public static class Text
    {
        /// <summary>With Debug set, details of exceptions are kept in messages.</summary>
        public static bool Debug { get; set; }

        public static string Translate(string text)
        {
            return LanguageTable.Current.Translate(text);
        }

        /// <summary>A translated prefix, ending with ": ".</summary>
        public static string Localize(string text)
        {
            return Translate(text) + ": ";
        }

        /// <summary>Text on one line.</summary>
        public static string Sanitize(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            return text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();
        }

        public static string Plain(string text)
        {
            return Sanitize(text);
        }

        /// <summary>The first line of a message, or all of it in debug mode.</summary>
        public static string Detail(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            if (Debug)
            {
                return text;
            }
            int end = text.IndexOfAny(new char[] { '\r', '\n' });
            return end < 0 ? text : text.Substring(0, end);
        }
    }
}
