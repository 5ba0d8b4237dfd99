/*
 * Reads a drive package's global variables and caches them per UUID. A call first checks the
 * variable cache, then the package cache, and only then asks PackageManager for the VCX package
 * whose identification carries that UUID. Each row of the GLB package's global-variables table
 * becomes a GLBVariable, and only variables with a known IEC type are kept. Scales from the
 * global-scales table are then copied onto the kept variables of the same name. Any failure is
 * logged as a warning, and the call returns null or the part already built.
 */
using FileHandler;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalbeVan.VCX_RENLATOR;

namespace GalbeVan.VCXHandling
{
    public static class GLBProvider
    {
        /// <summary>
        /// Holds found packages per UUID. A package stays here even when it has no GLB package, so
        /// later calls skip the search.
        /// </summary>
        static Dictionary<Guid, PackageWrapper> _loadedPackages = new Dictionary<Guid, PackageWrapper>();
        /// <summary>
        /// Holds only fully built lists, so a failed or partial build is attempted again on the
        /// next call.
        /// </summary>
        static Dictionary<Guid, SortedList<string, GLBVariable>> _loadedVariables = new Dictionary<Guid, SortedList<string, GLBVariable>>();

        public static SortedList<string, GLBVariable> GetGLBVariables(string UUID)
        {
            // A null or empty UUID returns null without logging a warning.
            if (string.IsNullOrEmpty(UUID))
            {
                return null;
            }

            SortedList<string, GLBVariable> result = null;
            try
            {
                // A malformed UUID makes the Guid constructor throw, which ends in the warning
                // below and a null result.
                Guid uID = new Guid(UUID);
                if (_loadedVariables.ContainsKey(uID))
                {
                    result = _loadedVariables[uID];
                }
                else
                {
                    PackageWrapper vcxpw;
                    if (_loadedPackages.ContainsKey(uID))
                    {
                        vcxpw = _loadedPackages[uID];
                    }
                    else
                    {
                        // FindVCXPackage rescans and may rebuild PackageManager's file index
                        // first, so this path can read and write files on disk.
                        vcxpw = VCX_RENLATOR.PackageManager.FindVCXPackage(new VCX_RENLATOR.DriveFileInfo() { Identification = { UUID = uID.ToString() } });
                    }

                    if (null != vcxpw && null != vcxpw.VCXFile)
                    {                       
                        if (!_loadedPackages.ContainsKey(uID))
                        {
                            _loadedPackages.Add(uID, vcxpw);
                        }
                        
                        FileHandler.VCXPackage glbpackage = vcxpw.VCXFile.FindGLBPackage(vcxpw.VCXFile.RootFolder);
                        if (null != glbpackage)
                        {
                            result = new SortedList<string, GLBVariable>();
                            // Rows are read by column name, so a missing column throws and ends in
                            // the warning.
                            foreach (System.Data.DataRow row in ((FileHandler.VDBFile)glbpackage.GlobalVariables).FileContent.Tables[0].Rows)
                            {
                                GLBVariable variable = new GLBVariable();
                                variable.Address = row["Address"].ToString();
                                variable.Type = row["Type"].ToString();
                                variable.Size = row["Size"].ToString();
                                variable.Name = row["Name"].ToString();
                                variable.BaseType = row["BaseType"].ToString();

                                // An unknown Type maps to 0: GLBVariable logs its own warning, and
                                // the variable is dropped here.
                                if (variable.IECType != 0)
                                {
                                    // SortedList.Add throws on a duplicate name, which stops the
                                    // build and returns the partial list without caching it.
                                    result.Add(variable.Name, variable);
                                }
                            }
                            foreach (System.Data.DataRow row in ((FileHandler.VDBFile)glbpackage.GlobalScales).FileContent.Tables[0].Rows)
                            {
                                // Scale rows whose names were not kept above are skipped.
                                if (result.ContainsKey(row["Name"].ToString()))
                                {
                                    result[row["Name"].ToString()].Scale = row["Scale"].ToString();
                                }
                            }

                            if (!_loadedVariables.ContainsKey(uID))
                            {
                                _loadedVariables.Add(uID, result);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RendaNia.EventReporting.EventStorage.AddEvent(new RendaNia.EventReporting.DCTEvent("Could not get GLB variables from VCX." + RendaNia.EventDefinitionManager.FormatException(ex.Message), RendaNia.EventReporting.DCTEvent.EventType.WARNING));
            }

            return result;
        }

        
    }
}
