namespace GalbeVan.VCX_RENLATOR
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    using RendaNia;

    using DeviceScan;

    using FileHandler;

    /// <summary>
    /// List of VCX with target drive file infos.
    /// </summary>
    [Serializable]
    public class DriveFileInfos
    {
        /// <summary>Initializes a new instance of the <see cref="DriveFileInfos" /> class.</summary>
        public DriveFileInfos()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveFileInfos"/> class.
        /// </summary>
        /// <param name="infos">List of target drive file infos.</param>
        /// <param name="version">Version of the DBT, which created the file.</param>
        public DriveFileInfos(List<DriveFileInfo> infos, string version)
        {
            // The list is stored as passed, and it may be null. The version records which DBT
            // wrote the file.
            this.Infos = infos;
            this.Version = version;
        }

        /// <summary>Gets or sets the list of VCX with target drive file infos.</summary>
        /// <value>List of VCX with target drive file infos.</value>
        public List<DriveFileInfo> Infos { get; set; }

        /// <summary>
        /// Gets or sets the version of the DBT, which created the file.
        /// </summary>
        /// <value>Version of the DBT</value>
        public string Version { get; set; }
    }

    /// <summary>
    /// date modification time and file path of structured vcx identification infos.
    /// </summary>
    [Serializable]
    public class DriveFileInfo
    {
        /// <summary>
        /// Full file path of the vcx(s)
        /// </summary>
        public string FilePath = string.Empty;

        /// <summary>
        /// The last modification time of the vcx(s)
        /// </summary>
        public DateTime ModificationTime = default(DateTime);

        /// <summary>
        /// The identification to edit the module.
        /// </summary>
        public RENLATORIdentification Identification = new RENLATORIdentification();

        /// <summary>Initializes a new instance of the <see cref="DriveFileInfo" /> class.</summary>
        public DriveFileInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveFileInfo" /> class.
        /// </summary>
        /// <param name="vcx">The source vcx.</param>
        /// <param name="filePath">The vcx file path.</param>
        /// <param name="modTime">The last time of file modification.</param>
        public DriveFileInfo(RENLATOR vcx, string filePath, DateTime modTime)
        {
            FilePath = filePath;
            ModificationTime = modTime;
            // The identification is taken directly from the RENLATOR, not rebuilt field by field as in
            // the VCX constructor.
            Identification = vcx.IdentificationInfo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveFileInfo"/> class.
        /// </summary>
        /// <param name="vcx">The source vcx.</param>
        /// <param name="filePath">The vcx file path.</param>
        /// <param name="modTime">The last time of file modification.</param>
        public DriveFileInfo(VCX vcx, string filePath, DateTime modTime)
        {
            // A VCX has no full identification block. Only DefineVDB and UUID are filled from it,
            // and the other fields keep whatever a new RENLATORIdentification holds. Because of this,
            // IsEqual on such an entry compares mostly those two fields.
            FilePath = filePath;
            ModificationTime = modTime;
            Identification = new RENLATORIdentification();
            // DefineVDB comes from the identification file of the VCX root folder, so RootFolder
            // must be set on the VCX passed in.
            Identification.DefineVDB = vcx.RootFolder.DCTIdentificationFile;
            Identification.UUID = vcx.UUID;
        }

        /// <summary>
        /// Compares object with this instance.
        /// </summary>
        /// <param name="other">The second VCX.</param>
        /// <returns>True if the objects are identical.</returns>
        public bool IsConditionsEqual(DriveFileInfo other)
        {
            // Only fields that are set on this instance are compared, so a null field here matches
            // anything in the other entry. The check is one-sided: if this entry has only UUID "A"
            // and the other has UUID "A" plus FB1, the result is true, but the reverse call
            // returns false. FilePath and ModificationTime are never compared, so two copies of
            // one setup at different paths count as equal.
            if (Identification == null)
            {
                // no identification found
                return (this == null);
            }

            // Each block below follows one rule: when this side has a value, the other side must
            // have a value too, and the two must match. Otherwise the comparison stops with false.
            if (Identification.FB1 != null)
            {
                if (other.Identification.FB1 == null || this.Identification.FB1 != other.Identification.FB1)
                {
                    return false;
                }
            }

            if (Identification.FB2 != null)
            {
                if (other.Identification.FB2 == null || this.Identification.FB2 != other.Identification.FB2)
                {
                    return false;
                }
            }

            if (Identification.FB3 != null)
            {
                if (other.Identification.FB3 == null || this.Identification.FB3 != other.Identification.FB3)
                {
                    return false;
                }
            }

            if (Identification.FB4 != null)
            {
                if (other.Identification.FB4 == null || this.Identification.FB4 != other.Identification.FB4)
                {
                    return false;
                }
            }

            if (Identification.FB5 != null)
            {
                if (other.Identification.FB5 == null || this.Identification.FB5 != other.Identification.FB5)
                {
                    return false;
                }
            }

            if (Identification.APISWID != null)
            {
                if (other.Identification.APISWID == null || this.Identification.APISWID != other.Identification.APISWID)
                {
                    return false;
                }
            }

            if (Identification.APISWVersion != null)
            {
                if (other.Identification.APISWVersion == null || this.Identification.APISWVersion != other.Identification.APISWVersion)
                {
                    return false;
                }
            }

            if (Identification.ApplicationID != null)
            {
                if (other.Identification.ApplicationID == null || this.Identification.ApplicationID != other.Identification.ApplicationID)
                {
                    return false;
                }
            }

            if (Identification.ApplicationRevision != null)
            {
                if (other.Identification.ApplicationRevision == null || this.Identification.ApplicationRevision != other.Identification.ApplicationRevision)
                {
                    return false;
                }
            }

            // DefineVDB is a byte array, so it is compared by content through ArrayEqual. Plain !=
            // on arrays would only compare references.
            if (Identification.DefineVDB != null)
            {
                if (other.Identification.DefineVDB == null || !ArrayEqual(Identification.DefineVDB, other.Identification.DefineVDB))
                {
                    return false;
                }
            }

            // Unlike the other fields, this check does not first require the other DeviceType to
            // be non-null. It compares the two values directly.
            if (Identification.DeviceType != null && Identification.DeviceType != other.Identification.DeviceType)
            {
                return false;
            }

            if (Identification.MCode != null)
            {
                if (other.Identification.MCode == null || this.Identification.MCode != other.Identification.MCode)
                {
                    return false;
                }
            }

            // MicroAppId is also compared byte by byte, for the same reason as DefineVDB.
            if (Identification.MicroAppId != null)
            {
                if (other.Identification.MicroAppId == null || !ArrayEqual(Identification.MicroAppId, other.Identification.MicroAppId))
                {
                    return false;
                }
            }

            if (Identification.SWPackageID != null)
            {
                if (other.Identification.SWPackageID == null || this.Identification.SWPackageID != other.Identification.SWPackageID)
                {
                    return false;
                }
            }

            if (Identification.SWPackageVersion != null)
            {
                if (other.Identification.SWPackageVersion == null || this.Identification.SWPackageVersion != other.Identification.SWPackageVersion)
                {
                    return false;
                }
            }

            if (Identification.UUID != null)
            {
                if (other.Identification.UUID == null || this.Identification.UUID != other.Identification.UUID)
                {
                    return false;
                }
            }

            // Reached only when every field set on this side was matched, including the case where
            // none are set.
            return true;
        }

        /// <summary>
        /// Both arrays must be non-null; the callers above check that before calling. Two empty
        /// arrays count as equal. Arrays of different lengths return false before any element is
        /// read.
        /// </summary>
        private static bool ArrayEqual(byte[] array1, byte[] array2)
        {
            if (array1.Length != array2.Length)
            {
                return false;
            }

            for (int i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
