using System.Windows;

using FileHandler;
using RendaNia;
using RendaNia.EventReporting;
using GalbeVan.DeviceTexts;

namespace GalbeVan
{
    /// <summary>
    /// The numeric values may be stored or compared, so keep them fixed.
    /// </summary>
    public enum DriveModel
    {
        Undefined   = 0,
        MCA         = 1,
        Micro       = 10, 
        Twenty      = 20,
        Mondeo      = 100,
        // The name some callers use for Undefined.
        NOT_DEFINED = Undefined,
    }

    public delegate void UpdateDriveNameEventDelegate();
    public delegate void UpdateDriveTabHeaderEventDelegate();
}
