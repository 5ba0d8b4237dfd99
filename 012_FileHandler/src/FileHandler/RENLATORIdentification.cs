using System.Collections.Generic;
using System.Linq;

namespace FileHandler {

  /// <summary>
  /// This class specifies the generic identification data which
  /// is used for the RENLATOR
  /// </summary>
  [System.Serializable]
  public class RENLATORIdentification:Core.IDeviceInfo {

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
    public bool ContainsModule(Core.Priority2 module) {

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
    public string GetFolder(Core.Priority2 module) {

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
    /// Gets or sets FeatureBlock1 (fab code of the module manufacturer in 3-Byte ASCII). e.g. 056
    /// </summary>
    public string FeatureBlock1 { get; set; }

    /// <summary>
    /// Gets or sets FeatureBlock2 (LIN of the delivery in 10-Byte ASCII). e.g. NXR840       
    /// </summary>
    public string FeatureBlock2 { get; set; }

    /// <summary>
    /// Gets or sets FeatureBlock3 (okBereich in 10-Byte ASCII). e.g. V2210-CS57
    /// </summary>
    public string FeatureBlock3 { get; set; }

    /// <summary>
    /// Gets or sets FeatureBlock4 (LIN in 10-Byte ASCII)
    /// </summary>
    public string FeatureBlock4 { get; set; }

    /// <summary>
    /// Gets or sets FeatureBlock5 (K-Linie in 10-Byte ASCII)
    /// </summary>
    public string FeatureBlock5 { get; set; }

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
    public string Uuid { get; set; }

#endregion

    #region OVERRIDES

    /// <summary>
    /// Is the candidate binary compatible with the initial binary?
    /// </summary>
    /// <param name="candDelInfos">Compare the candidate with </param>
    /// <returns>Yes, if binary is compatible, No, if not compatible</returns>
    public bool MatchesIdentification(Core.IDeviceInfo candDelInfos) {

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

      // FeatureBlock1
      if (FeatureBlock1 != null) {
        if (candDelInfos.FeatureBlock1 == null ||
          FeatureBlock1 != candDelInfos.FeatureBlock1) {
          return false;
        }
      }

      // FeatureBlock2
      if (FeatureBlock2 != null) {
        if (candDelInfos.FeatureBlock2 == null ||
          FeatureBlock2 != candDelInfos.FeatureBlock2) {
          return false;
        }
      }

      // FeatureBlock3
      if (FeatureBlock3 != null) {
        if (candDelInfos.FeatureBlock3 == null ||
          FeatureBlock3 != candDelInfos.FeatureBlock3) {
          return false;
        }
      }

      // FeatureBlock4
      if (FeatureBlock4 != null) {
        if (candDelInfos.FeatureBlock4 == null ||
          FeatureBlock4 != candDelInfos.FeatureBlock4) {
          return false;
        }
      }

      // FeatureBlock5
      if (FeatureBlock5 != null) {
        if (candDelInfos.FeatureBlock5 == null ||
          FeatureBlock5 != candDelInfos.FeatureBlock5) {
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
      if (Uuid != null) {
        if (candDelInfos.Uuid == null ||
            Uuid != candDelInfos.Uuid) {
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
    public Core.Priority2 Module;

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
    public ModuleFolderPair(Core.Priority2 module, string folder) {
      Module = module;
      Folder = folder;
    }
  }
}
