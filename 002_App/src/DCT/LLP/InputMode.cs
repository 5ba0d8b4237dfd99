namespace DCT.LLP
{
    /// <summary>
    /// Modes of an LLP input as the drive stores them in the input's mode item.
    /// </summary>
    public enum InputMode
    {
        NotUsed = 0,
        ID = 1,
        IDAndBit = 2,
        Constant = 3
    }
}
