using System;
using System.Collections.Generic;
using System.Data;
using FileHandler;

namespace App {
    /// <summary>
    /// Domainservice, der auf die GLB-Datei eines Dreh- bzw. Frässchrittes zugreift
    /// </summary>
    public static class PackageCatalog {
        // Die bereits geladenen Dateien je UUID.
        private static Dictionary<Guid, PackageDocument> loadedFiles = new Dictionary<Guid, PackageDocument>();
        // Die Variablen je UUID. Damit nicht mehrfach aus der GLB gelesen werden muss.
        private static Dictionary<Guid, SortedList<string, ILabeled>> variableCache
            = new Dictionary<Guid, SortedList<string, ILabeled>>();

        /// <summary>
        /// Erstellt aus der GLB-Datei die SortedList mit allen globalen Variablen und den selbst hinzugefügten Variablen.
        /// Die Skalierungen sind einbezogen, sofern die Skalierungsdatei in der Package-Struktur enthalten ist.
        /// Bei leerer UUID wird null zurückgegeben.
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public static SortedList<string, ILabeled> GetVariables(string uuid) {
            // Null or empty UUID returns null before any parsing, so callers must handle null as
            // well as an empty result.
            if (string.IsNullOrEmpty(uuid)) {
                return null;
            }
            SortedList<string, ILabeled> varSlList = null;
            try {
                // A malformed UUID throws here; the catch below logs it and null is returned.
                Guid grd = new Guid(uuid);
                // Wurden die Werte schon geholt ?
                if (variableCache.ContainsKey(grd))       
                    return variableCache[grd];

                PackageDocument file = null;
                // A file whose variables were never cached is reused from loadedFiles instead of
                // being reloaded.
                if (loadedFiles.ContainsKey(grd))
                    file = loadedFiles[grd];
                else {
                    DriveFileInfo dfILB = new DriveFileInfo();
                    dfILB.Identification.UUID = grd.ToString();
                    file = RenlatorFileCache.LoadVcxFile(dfILB);
                }

                if (file != null) {
                    if (file.VCXFile != null) {
                        // The file is cached only when it has a VCX part, so a file without one is
                        // fetched again on every call.
                        if (!loadedFiles.ContainsKey(grd))
                            loadedFiles.Add(grd, file);

                        VCXPackage glbPkg = file.VCXFile.FindGLBPackage(file.VCXFile.RootFolder);
                        if (glbPkg != null) {
                            varSlList = new SortedList<string, ILabeled>();
                            // globale PLC-Variablen
                            foreach (DataRow row in ((VDBFile)glbPkg.GlobalVariables).FileContent.Tables["VERSIONS"].Rows) {

                                var variable = new VariableEntry();
                                variable.Address = row["Address"].ToString();
                                variable.Type = row["Type"].ToString();
                                variable.Size = row["Size"].ToString();
                                variable.Name = row["Name"].ToString();
                                variable.BaseType = row["Basetype"].ToString();
                                // Die ungültigen Variablen werden rausgenommen.
                                if (variable.Size2 != -1) {
                                    varSlList.Add(variable.Name, variable);
                                }
                            }
                            // Skalierung über den Namen der Variablen suchen
                            foreach (DataRow row in ((VDBFile)glbPkg.GlobalScales).FileContent.Tables["VERSIONS"].Rows) {
                                // Scales are matched by variable name; scale rows without a
                                // matching variable are ignored.
                                if (varSlList.ContainsKey(row["Name"].ToString())) {
                                    if (varSlList[row["Name"].ToString()] is VariableEntry) {
                                        ((VariableEntry)varSlList[row["Name"].ToString()]).Scale = row["Scale"].ToString();
                                    }
                                }
                            }
                        }
                        // und noch selbst hinzugefügte Variablen
                        if (file.VCXFile.RootFolder.Variables != null) {
                            // User-added variables are still returned when the package has no GLB
                            // part.
                            if (varSlList == null)
                                varSlList = new SortedList<string, ILabeled>();
                            var varSetLib = new VariableFile(file.VCXFile.RootFolder.Variables.GetAsBinary());
                            foreach (DataPoint item in varSetLib.Variables) {
                                // On a name clash the global variable wins and the user-added one
                                // is skipped.
                                if (!varSlList.ContainsKey(item.Label2)) {
                                    varSlList.Add(item.Label2, item);
                                }
                            }
                        }

                        // Only non-empty lists are cached, so an empty result is rebuilt on the
                        // next call.
                        if (varSlList != null && varSlList.Count > 0) {
                            if (!variableCache.ContainsKey(grd))
                                variableCache.Add(grd, varSlList);
                        }
                    }
                }
            } catch (Exception e) {
                Logger.Log(new LogEntry(
                    "VarSetIO.GetVarsOfGrandStep() error? " + TextFormatter.Format(e.Message),
                    LogEntry.LogLevel.Error));
            }
            // After an exception this may be a partly filled list, which is returned but never
            // cached.
            return varSlList;
        }
    }
}
