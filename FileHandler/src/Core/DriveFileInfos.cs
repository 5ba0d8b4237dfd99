/*
 * Holds serializable records of files on a drive: each DriveFileInfo ties a file path and
 * modification time to an identification, and DriveFileInfos groups such records under a version
 * string. A separate VersionInfo wraps a single integer version. Identity checks on a record are
 * handed to its identification object.
 */
using System.Collections.Generic;
namespace Core {
	public sealed class VersionInfo {
		private int _version;
		public VersionInfo() {
		}
		public int Version {
			get {
				return _version;
			}
			set {
				_version = value;
			}
		}
	}
}
namespace FileHandler
{
    [System.Serializable]
    public class DriveFileInfos
    {
        public DriveFileInfos()
        {
        }

        public DriveFileInfos(List<DriveFileInfo> infos, string version)
        {
            Infos = infos;
            Version = version;
        }

        public List<DriveFileInfo> Infos { get; set; }
        public string Version { get; set; }
    }

    [System.Serializable]
    public class DriveFileInfo
    {
        public string FilePath = string.Empty;
        public System.DateTime ModificationTime = default(System.DateTime);
        public RENLATORIdentification Identification = new RENLATORIdentification();

        public DriveFileInfo()
        {
        }

        public DriveFileInfo(RENLATORIdentification identification, string filePath, System.DateTime modificationTime)
        {
            FilePath = filePath;
            ModificationTime = modificationTime;
            Identification = identification;
        }
        /// <summary>
        /// Builds a fresh identification instead of keeping one from the source record, copying
        /// only the product code and spare part; other identification fields keep whatever the
        /// parameterless constructor gives them.
        /// </summary>
        public DriveFileInfo(Core.SourceFileRecord file, string filePath, System.DateTime modificationTime)
        {
            FilePath = filePath;
            ModificationTime = modificationTime;
            Identification = new RENLATORIdentification();
            Identification.ProductCode = file.ProductIdentification.ProductCode;
            Identification.SparePart = file.SparePart;
        }

        /// <summary>
        /// Returns false when Identification has been set to null, for example through the
        /// three-argument constructor; otherwise the answer comes entirely from the
        /// identification's own comparison.
        /// </summary>
        public bool MatchesIdentity(Core.IDeviceInfo vehicleMem)
        {
            if (Identification == null)
                return false;
            return Identification.MatchesIdentification(vehicleMem);
        }
    }
}
