/*
 * Holds one event text under its ID, keeping the registered default text beside a current text
 * that can be changed later.
 */
namespace RendaNia
{
    class EventDefinition
    {
        public EventDefinition(string id, string defaultText)
        {
            ID = id;
            Text = defaultText;
            DefaultText = defaultText;
        }

        public string ID { get; private set; }
        public string Text { get; set; }
        public string DefaultText { get; private set; }
    }
}
