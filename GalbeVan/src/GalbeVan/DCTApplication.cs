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
        // Models the DCT views tell apart by name; the ids the drives report for them are the
        // hidden values TargetInfo.Model maps from.
        NT_0150_V103 = 11,
        NT_0300_V103 = 12,
        VFC_10100_E_BV_200 = 101,
        TTC250 = 200,
        TTC500 = 201,
        TTC500_IIA = 202,
        Neptune = 300,
        New_Mode = 400,
        drareza_workbench = 500,
    }

    public delegate void UpdateDriveNameEventDelegate();
    public delegate void UpdateDriveTabHeaderEventDelegate();
}
