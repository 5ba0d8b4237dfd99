/*
 * Asks a SOAP update service which packages are available and returns those the local installation
 * lacks. CheckForUpdates walks the configured endpoints in order and identifies the caller by
 * MachineIdentity's hash. For services of version 3 or later, each remote support file without a
 * matching local DriveFileInfo becomes a File package. A LanguageFile package is added when the
 * server's language file is newer than the current VCX content date. Failures are logged through
 * the injected ILogger instead of being thrown to the caller.
 */
using DCT.UpdateService;
using FileHandler;
using System;
using System.Collections.Generic;
using Utils.Core.IO.Monitoring;
using DriveFileInfo = GalbeVan.VCX_RENLATOR.DriveFileInfo;

namespace App.Drives
{
    public class UpdateChecker
    {
        #region private fields
        private string[] URIPathArray;
        private ILogger Logger;
        #endregion
        public UpdateChecker(string[] _UriPathArray, ILogger _Logger)
        {
            URIPathArray = _UriPathArray;
            Logger = _Logger;
        }
        public List<UpdatePackage> CheckForUpdates(string mandant, string application, string currentVersion, string culture, List<DriveFileInfo> driveFileInfo, FileHandler.VCX currentVCX)
        {
            List<UpdatePackage> updatePackageSelectableList = new List<UpdatePackage>();
            // A null endpoint list is treated as empty, so the method then returns an empty list
            // without contacting any service.
            if (URIPathArray == null) URIPathArray = new string[] { };
            for (int i = 0; i < URIPathArray.Length; i++)
            {
                try
                {
                    UpdateAgentSoapClient client = new UpdateAgentSoapClient();
                    // A null entry keeps whatever address the client was constructed with.
                    if (URIPathArray[i] != null)
                        client.Endpoint.Address = new System.ServiceModel.EndpointAddress(URIPathArray[i]);

                    InputData inputData = new InputData()
                    {
                        CallerID = MachineIdentity.GetMachineId(),
                        ApplicationName = application,
                        ApplicationVendor = mandant,
                        ApplicationVersion = currentVersion,
                        CallerCulture = culture
                    };

                    var version = client.GetServiceVersion(inputData);
                    // A service below version 3 answers only the version call. That endpoint still
                    // counts as handled, and no packages are added from it.
                    if (version >= 3)
                    {
                        var packageData = client.GetPackageUpdateInfos(inputData);
                        updatePackageSelectableList.AddRange(GetDifferenceWithDriveInfo(driveFileInfo, packageData.Packages));

                        if (IsLanguageFileUpdateNecessary(packageData.LangugageFile, currentVCX))
                        {
                            //add package for the language file
                            updatePackageSelectableList.Add(new UpdatePackage()
                            {
                                Type = UpdatePackage.UpdateKind.LanguageFile,
                                UpdatePackageURL = packageData.LangugageFile.URL,
                                SizeInBytes = packageData.LangugageFile.SizeInBytes
                            });
                        }
                    }
             
                }
                catch (Exception ex)
                {
                    // Any failure, including in the version call, sends the loop on to the next
                    // endpoint.
                    Logger.Error("Creating update list with servver was faild.", ex);
                    continue;
                }

                // Reached only when an endpoint completes without an exception, so at most one
                // endpoint contributes results. For example, with three URIs where the first
                // throws, the second is used and the third is never contacted.
                break;
            }

            return updatePackageSelectableList;
        }
        /// <summary>
        /// Keeps server files that have no locally present counterpart, wrapping each in
        /// RenlatorIdentificationAdapter for the comparison. A server list fully matched by the
        /// drive contents yields an empty list.
        /// </summary>
        private List<UpdatePackage> GetDifferenceWithDriveInfo(List<DriveFileInfo> driveFileInfo, IList<SupportFile> IUPISupportFileList)
        {
            List<UpdatePackage> differenceList = new List<UpdatePackage>();
            foreach (var IUPISuppordFile in IUPISupportFileList)
            {

                if (!ExistInDriveFileInfo(new RenlatorIdentificationAdapter(IUPISuppordFile.FileInfo), driveFileInfo))
                {
                    differenceList.Add(new UpdatePackage()
                    {
                        Type = UpdatePackage.UpdateKind.File,
                        SizeInBytes = IUPISuppordFile.SizeInBytes,
                        UpdatePackageURL = IUPISuppordFile.URL
                    });
                }

            }

            return differenceList;
        }
        /// <summary>
        /// Builds a probe DriveFileInfo carrying only the identification and asks each local entry
        /// whether its conditions equal it. The cast requires info to be a
        /// RenlatorIdentificationAdapter; anything else throws into the endpoint loop's catch.
        /// </summary>
        private bool ExistInDriveFileInfo(IVCGIdentification info, List<DriveFileInfo> driveFileInfo)
        {
            foreach (DriveFileInfo DFI in driveFileInfo)
            {

                if (DFI.IsConditionsEqual(new DriveFileInfo { Identification = ((RenlatorIdentificationAdapter)info).Identification }))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true only when both a VCX and language info are present, the VCX content date is
        /// non-empty, and that date parses to a moment earlier than the server's date. A missing
        /// input, an empty date or a parse error all give false.
        /// </summary>
        private bool IsLanguageFileUpdateNecessary(LangFileInfo langFileInfo, FileHandler.VCX curVcx)
        {
            try
            {
                if (curVcx != null)
                {
                    if (langFileInfo != null)
                    {
                        if (!string.IsNullOrEmpty(curVcx.RootFolder.ContentFile.Date))
                        {
                            // Parsed by the current culture's rules. Text that does not parse
                            // throws and lands in the catch below, which logs it and returns
                            // false.
                            DateTime VCXDate = DateTime.Parse(curVcx.RootFolder.ContentFile.Date);
                            if ((DateTime.Compare(VCXDate, langFileInfo.Date) < 0))
                                return true;
                            else
                                return false;
                        }
                        else
                        {
                            Logger.Debug("VCX has no date in it -> Language update is available");
                            return false;
                        }
                    }

                }
                Logger.Debug("no vcx file, cannot determie if there is a language update for the application");

            }
            catch (Exception expc)
            {
                Logger.Error("Error check language info", expc);
            }

            return false;
        }
    }
}
