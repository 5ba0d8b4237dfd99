namespace App.Drives
{
    /// <summary>
    /// One entry of a conversion-pair drop-down in the special-type editor: the pair's text, its
    /// value, and whether it is the value held now. The editor binds an item's content and
    /// selection to the properties named by m_strName and m_strSelect.
    /// </summary>
    public class CPComboItem
    {
        public const string m_strName = "Name";
        public const string m_strSelect = "Selected";

        public CPComboItem(string name, int value, bool selected)
        {
            Name = name;
            Value = value;
            Selected = selected;
        }

        public string Name { get; private set; }

        public int Value { get; private set; }

        public bool Selected { get; set; }
    }
}
