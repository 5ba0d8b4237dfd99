namespace DCT
{
    /// <summary>
    /// Raised by a TabItemWithClose when its close button is pressed.
    /// </summary>
    public delegate void TabitemClosing(TabItemWithClose tabItem);
}
