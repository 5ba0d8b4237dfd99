namespace App.Utilities
{
    public interface ConfigItem
    {
        /// <summary>
        ///    Returns the child item with the given name.
        /// </summary>
        ConfigItem GetChild(string name);
        /// <summary>
        /// Values are looked up by name on this item, not on its children.
        /// </summary>
        bool IsTrue(string name);
        int GetInt(string name);

        /// <summary>
        /// Returns the string value of the given name.
        /// </summary>
        string GetString(string name);
    }
}
