namespace Printing
{
    public interface IPrintableItem
    {
        bool CanBePrinted { get; }
        string DriveName { get; }
        string ViewName { get; }
        string Comment { get; set; }
        bool PrintComment { get; set; }
        string FilePath { get; }
    }
}
