/*
 * Lists twelve service kinds whose values are implicit, numbered from zero in declared order.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace App.Drives
{
    public enum ServiceKind
    {
        /// <summary>
        /// UserComment is zero, so it is the default value.
        /// </summary>
        UserComment,
        CommunicationDiagnostics,
        ParametersAndValues,
        Faults,
        DataloggerFiles,
        Events,
        SessionFiles,
        DriveInfo,
        GeneralInfo,
        ZipFilePath,
        Zip,
        DeleteTemp
    }
}
