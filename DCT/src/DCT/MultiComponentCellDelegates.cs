using GalbeVan;

namespace DCT
{
    /// <summary>
    /// Raised by MultiComponentCell when the cell gives the focus back to its view.
    /// </summary>
    public delegate void FocusUIDelegate(Drive parentDrive);

    /// <summary>
    /// Raised by MultiComponentCell when an edited value is to be loaded to the drive.
    /// </summary>
    public delegate void LoadValueDelegate(Drive parentDrive);

    /// <summary>
    /// Asks the view for the width of the value column.
    /// </summary>
    public delegate void GetColumnWidthDelegate(out double width);

    /// <summary>
    /// Tells the view the width the value column needs.
    /// </summary>
    public delegate void UpdateColumnWidthDelegate(double width);

    /// <summary>
    /// Raised by MultiComponentCell when the user starts editing a value.
    /// </summary>
    public delegate void UserEditingValueDelegate(Drive parentDrive);
}
