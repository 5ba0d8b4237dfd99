/*
 * Holds display text keyed by an ID, keeping its default fixed while Text may change.
 */
using System.Windows.Controls;

namespace App
{
    class LocalizedText
    {
        public LocalizedText(string id, string defaultText)
        {
            ID = id;
            DefaultText = defaultText;
            // Text starts as the default until a caller replaces it.
            Text = defaultText;
        }

        public string ID { get; private set; }

        public string Text { get; set; }

        public string DefaultText { get; private set; }
    }
}
