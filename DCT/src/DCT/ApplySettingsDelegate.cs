namespace DCT
{
    /// <summary>
    /// Raised by DCTSettingsDialog when the user applies the options.
    /// </summary>
    public delegate void ApplySettingsDelegate();
}
