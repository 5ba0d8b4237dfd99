using System.Collections.Generic;
using System.Linq;

namespace FileHandler {

  /// <summary>
  /// This class specifies the generic identification data which
  /// is used for the RENLATOR
  /// </summary>
  [System.Serializable]
  public class RENLATORIdentification:IVCGIdentification {

    /// <summary>
    /// Constructor
    /// </summary>
    public RENLATORIdentification() {
      // The list starts empty rather than null, so ContainsModule and GetFolder can enumerate it
      // without a null check unless a caller sets the property to null.
      this.ModuleFolderList = new List<ModuleFolderPair>();
    }

    /// <summary>
    /// List of module types and the respective folder associated
    /// </summary>
    public List<ModuleFolderPair> ModuleFolderList { get; set; }

    /// <summary>
    ///  Checks whether a folder is assigned to the specified module
    /// </summary>
    /// <param name="module">Module to look for</param>
    /// <returns>Yes, if exists, No, if it does not exist</returns>
    public bool ContainsModule(MicroModuleType module) {

      // ToList iterates over a snapshot, so the loop does not fail if the list is changed during
      // the enumeration; the first pair with the module decides.
      foreach (ModuleFolderPair folderpair in ModuleFolderList.ToList()) {
        if (folderpair.Module == module) {
          return true;
        }
      }
      // An empty list, or a list without the module, gives false.
      return false;
    }

#region Get Methods

    /// <summary>
    /// Gets the folder for a specified module
    /// </summary>
    /// <param name="module">Module to look for</param>
    /// <returns>The folder of the module, null if none is assigned</returns>
    public string GetFolder(MicroModuleType module) {

      // With duplicate pairs for one module, the folder of the first pair in list order is
      // returned.
      foreach (ModuleFolderPair folderpair in ModuleFolderList.ToList()) {
        if (folderpair.Module == module) {
          return folderpair.Folder;
        }
      }
      // Null means no pair exists for the module; a pair whose folder itself is null also yields
      // null, so callers cannot tell the two apart.
      return null;
    }

#endregion


#region APP INFOS

    /// <summary>
    /// Read the module code from the s-record (MCode)
    /// </summary>
    public string MCode { get; set; }

    /// <summary>
    /// Gets or sets the device type
    /// </summary>
    public ushort? DeviceType { get; set; }

    /// <summary>
    /// Gets or sets the MicroAppId
    /// </summary>
    public byte[] MicroAppId { get; set; }

    /// <summary>
    /// Gets or sets the AppLicationId
    /// </summary>
    public string ApplicationID { get; set; }

    /// <summary>
    /// Gets or sets the SW Version of the delivery. The first byte determines
    /// vehicle specific application. 0xFF if vehicle independent
    /// </summary>
    public string ApplicationRevision { get; set; }

    /// <summary>
    /// Gets or Sets the flag, that indicates whether the Binary contains Lexicon files or not
    /// </summary>
    public bool ContainsTexts { get; set; }

    /// <summary>
    /// Gets or sets the ApplicationPartNoK4 (izPrgramm in 5-Byte ASCII)
    /// </summary>
    public string APISWID { get; set; }

    /// <summary>
    /// Gets or sets the ApplicationRevisionK4 (AMB in 4-Byte ASCII). e.g. 0102
    /// </summary>
    public string APISWVersion { get; set; }


    /// <summary>
    /// Gets or sets FB1 (fab code of the module manufacturer in 3-Byte ASCII). e.g. 056
    /// </summary>
    public string FB1 { get; set; }

    /// <summary>
    /// Gets or sets FB2 (LIN of the delivery in 10-Byte ASCII). e.g. NXR840       
    /// </summary>
    public string FB2 { get; set; }

    /// <summary>
    /// Gets or sets FB3 (okBereich in 10-Byte ASCII). e.g. V2210-CS57
    /// </summary>
    public string FB3 { get; set; }

    /// <summary>
    /// Gets or sets FB4 (LIN in 10-Byte ASCII)
    /// </summary>
    public string FB4 { get; set; }

    /// <summary>
    /// Gets or sets FB5 (K-Linie in 10-Byte ASCII)
    /// </summary>
    public string FB5 { get; set; }

    /// <summary>
    /// Gets or sets the ApplicationPartNo (izPrgramm in 5-Byte ASCII)
    /// </summary>
    public string SWPackageID { get; set; }

    /// <summary>
    /// Gets or sets the SW Version of the delivery. The first byte determines
    /// vehicle specific application. 0xFF if vehicle independent
    /// </summary>
    public string SWPackageVersion { get; set; }

    /// <summary>
    /// DeliveryInfo: Gets or sets the DefineVDB
    /// </summary>
    public byte[] DefineVDB { get; set; }

    /// <summary>
    /// Gets or sets the UUID
    /// </summary>
    public string UUID { get; set; }

#endregion

    #region OVERRIDES

    /// <summary>
    /// Is the candidate binary compatible with the initial binary?
    /// </summary>
    /// <param name="candDelInfos">Compare the candidate with </param>
    /// <returns>Yes, if binary is compatible, No, if not compatible</returns>
    public bool MatchesIdentification(IVCGIdentification candDelInfos) {

      // A missing candidate never matches, even if every reference field is null.
      if (candDelInfos == null) {
        return false;
      }

      // MCode
      if (MCode != null) {
        // Each field is checked only when the reference value is set; a null reference field
        // accepts any candidate value. A candidate null where the reference has a value is a
        // mismatch. String comparison is ordinal and case sensitive.
        if (candDelInfos.MCode == null ||
            MCode != candDelInfos.MCode) {
          return false;
        }
      }

      // DeviceType
      if (DeviceType != null) {
        // Both sides are nullable, so the explicit null check on the candidate keeps a null
        // candidate from passing the lifted inequality.
        if (candDelInfos.DeviceType == null ||
            DeviceType != candDelInfos.DeviceType) {
          return false;
        }
      }

      // MicroAppId
      if (MicroAppId != null) {
        // Arrays are compared by content, not by reference; the candidate null check must come
        // first because isByteFieldCompatible reads Length without guarding against null.
        if (candDelInfos.MicroAppId == null ||
            !isByteFieldCompatible(MicroAppId, candDelInfos.MicroAppId)) {
          return false;
        }
      }

      // ApplicationID
      if (ApplicationID != null) {
        if (candDelInfos.ApplicationID == null ||
            ApplicationID != candDelInfos.ApplicationID) {
          return false;
        }
      }

      // ApplicationRevision
      if (ApplicationRevision != null) {
        if (candDelInfos.ApplicationRevision == null ||
            ApplicationRevision != candDelInfos.ApplicationRevision) {
          return false;
        }
      }

     // APISWID
      if (APISWID != null) {
        if (candDelInfos.APISWID == null ||
           APISWID != candDelInfos.APISWID) {
          return false;
        }
      }

      // APISWVersion
      if (APISWVersion != null) {
        if (candDelInfos.APISWVersion == null ||
           APISWVersion != candDelInfos.APISWVersion) {
          return false;
        }
      }

      // FB1
      if (FB1 != null) {
        if (candDelInfos.FB1 == null ||
          FB1 != candDelInfos.FB1) {
          return false;
        }
      }

      // FB2
      if (FB2 != null) {
        if (candDelInfos.FB2 == null ||
          FB2 != candDelInfos.FB2) {
          return false;
        }
      }

      // FB3
      if (FB3 != null) {
        if (candDelInfos.FB3 == null ||
          FB3 != candDelInfos.FB3) {
          return false;
        }
      }

      // FB4
      if (FB4 != null) {
        if (candDelInfos.FB4 == null ||
          FB4 != candDelInfos.FB4) {
          return false;
        }
      }

      // FB5
      if (FB5 != null) {
        if (candDelInfos.FB5 == null ||
          FB5 != candDelInfos.FB5) {
          return false;
        }
      }

      // SWPackageID
      if (SWPackageID != null) {
        if (candDelInfos.SWPackageID == null ||
           SWPackageID != candDelInfos.SWPackageID) {
          return false;
        }
      }

      // SWPackageVersion
      if (SWPackageVersion != null) {
        if (candDelInfos.SWPackageVersion == null ||
            SWPackageVersion != candDelInfos.SWPackageVersion) {
          return false;
        }
      }

      // DefineVDB
      if (DefineVDB != null) {
        // Same content comparison as MicroAppId: equal length and identical bytes in order.
        if (candDelInfos.DefineVDB == null ||
            !isByteFieldCompatible(DefineVDB, candDelInfos.DefineVDB)) {
          return false;
        }
      }

      // UUID
      if (UUID != null) {
        if (candDelInfos.UUID == null ||
            UUID != candDelInfos.UUID) {
          return false;
        }
      }

      #endregion
      // Reached only when every set reference field matched, so a reference with all fields null
      // accepts any non-null candidate.
      return true;
    }

    #region PRIVATE_METHODES

    /// <summary>
    /// Compares to byte fields if they are equal, because
    /// there is no simple method in C# to compare, if the
    /// content is the same. And the length must be the same.
    /// </summary>
    /// <param name="bytefield">Field 1</param>
    /// <param name="bytefield2">Field 2 to compare with 1</param>
    /// <returns>Yes, if both fields hold the same bytes</returns>
    private bool isByteFieldCompatible(byte[] bytefield, byte[] bytefield2) {
      // Different lengths never match, even if one array is a prefix of the other, for example
      // three bytes against the same three plus one more.
      if (bytefield.Length != bytefield2.Length) {
        return false;
      }

      // Both arrays have the same length here, so indexing the second with i stays in range. Two
      // empty arrays are equal.
      for (int i = 0; i < bytefield.Length; i += 1) {
        if (bytefield[i] != bytefield2[i]) {
          return false;
        }
      }
      return true;
    }


    #endregion

  }

  /// <summary>
  /// Assignment of a module to its folder
  /// </summary>
  [System.Serializable]
  public class ModuleFolderPair {

    /// <summary>
    /// The module
    /// </summary>
    public MicroModuleType Module;

    /// <summary>
    /// The folder associated with the module
    /// </summary>
    public string Folder;

    /// <summary>
    /// Constructor
    /// </summary>
    public ModuleFolderPair() {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="module">The module</param>
    /// <param name="folder">The folder associated with the module</param>
    public ModuleFolderPair(MicroModuleType module, string folder) {
      Module = module;
      Folder = folder;
    }
  }
}
