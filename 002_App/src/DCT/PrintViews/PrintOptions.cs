namespace DCT.PrintViews
{
    /// <summary>
    /// A view as the print dialog sees it: the names printed in its header and the comment printed
    /// with it.
    /// </summary>
    public interface PrintOptions
    {
        bool CanBePrinted { get; }
        string DriveName { get; }
        string ViewName { get; }
        string Comment { get; set; }
        bool PrintComment { get; set; }
        string FilePath { get; }
    }
}
