using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;
using App;

namespace GalbeVan
{
	/// <summary>
	/// A class to maintain drive properties and are exported to XML
	/// </summary>
	[Serializable]
	public class DriveProperties
	{
		/// <summary>
		/// A enumeration for Drive Type
		/// </summary>
		public enum DriveType
		{
			None,
			Primary,
			Secondary,
			Tertiary,
			// The names the views use for the three kinds: a drive reached online, a parameter file
			// opened offline and a user set.
			COMMUNICATION = Primary, Normal = Primary, Servo = Primary, Device = Primary, Real = Primary,
			OFFLINE = Secondary, File = Secondary,
			USERSET = Tertiary, AFE = Tertiary, Monitor = Tertiary
		}

		/// <summary>
		/// Model type ids of the drives a scan finds (TargetInfo.DriveModelType).
		/// </summary>
		public enum DriveModelType
		{
			JalravoRS2 = (int)DriveModel.Micro,
			JalravoMi = (int)DriveModel.Twenty,
			JalravoRCM = (int)DriveModel.Mondeo
		}

		/// <summary>
		/// A enumeration for Type of File
		/// </summary>
		public enum FileKind
		{
			None,
			Binary,
			Text,
			Index,
			Data,
			Config
		}

		/// <summary>
		/// file version
		/// </summary>
		private string m_version = string.Empty;

		/// <summary>
		/// Parameter date at the time of save
		/// </summary>
		private string m_date = string.Empty;


		private string _filePath = string.Empty;

		private DriveType m_driveType;

		private FileKind m_fileType;

		private CommunicationSettings m_commSettings;

		private bool m_fileModified;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="driveType"></param>
		/// <param name="commSettings"></param>
		public DriveProperties(DriveType driveType, CommunicationSettings commSettings)
		{
			m_driveType = driveType;
			m_commSettings = commSettings;
		}

		/// <summary>
		/// Remove path from the filepath and return the filename
		/// </summary>
		/// <param name="_filePath"></param>
		/// <returns></returns>
		private string GetFileNameFromFilePath(string _filePath)
		{
			// The separator and the not-found result both come from resources; when no separator
			// is found the whole path is returned unchanged.
			int countIndex = _filePath.LastIndexOf(StringResources.ReadString(9560));
			if (countIndex == ResourceReader.ReadInt32(7845))
				return _filePath;

			// Start and length use separate resource offsets; they must stay consistent or
			// Substring throws for a separator at the end of the path.
			string _fileName = _filePath.Substring(countIndex + ResourceReader.ReadInt32(7849), _filePath.Length - (countIndex + ResourceReader.ReadInt32(7853)));

			return _fileName;
		}

		/// <summary>
		/// Version of the file
		/// </summary>
		public string Version
		{
			set
			{
				m_version = value;
			}
			get
			{
				return m_version;
			}
		}

		/// <summary>
		/// Date at which the file was saved
		/// </summary>
		public string Date
		{
			set
			{
				m_date = value;
			}
			get
			{
				return m_date;
			}
		}

		/// <summary>
		/// Last file path used
		/// </summary>
		public string FilePath
		{
			set
			{
				_filePath = value;
			}
			get
			{
				return _filePath;
			}
		}

		/// <summary>
		/// Method to extract file name from path.
		/// </summary>
		public string FileName
		{
			get
			{
				/// Empty by default
				string _fileName = string.Empty;
				/// check that filepath doesn't contain ""
				if (!FilePath.Equals(string.Empty))
				{
					// FilePath must not be null here, since Equals is called on it; an empty path
					// gives an empty name without touching the helper.
					_fileName = GetFileNameFromFilePath(FilePath);
				}

				return _fileName;
			}
		}

		/// <summary>
		/// Type of Drive/Device
		/// </summary>
		public DriveType Type
		{
			set
			{
				m_driveType = value;
			}
			get
			{
				return m_driveType;
			}
		}

		/// <summary>
		/// Type of file
		/// </summary>
		public FileKind TypeOfFile
		{
			set
			{
				m_fileType = value;
			}
			get
			{
				return m_fileType;
			}
		}

		/// <summary>
		/// Set by the caller from the file system; ReadOnly is derived from it on every read.
		/// </summary>
		public FileAttributes Attributes
		{
			set;
			get;
		}

		public bool ReadOnly
		{
			get
			{
				// Masks the attribute bits with a resource value and compares with another, so the
				// result depends on both values matching the intended flag.
				return (((int)Attributes & ResourceReader.ReadInt32(7857)) == ResourceReader.ReadInt32(7861));
			}
		}

		/// <summary>
		/// Indicate if any parameter has been modified after last save
		/// </summary>
		public bool FileModified
		{
			set
			{
				m_fileModified = value;
				// Every assignment raises the header event, even when the value does not change;
				// handlers then read FileModified themselves.
				if (DriveTabHeaderChanged != null)
					DriveTabHeaderChanged();
			}
			get
			{
				return m_fileModified;
			}
		}

		/// <summary>
		/// Event used to update drive tab header. It then gets the value of FileModified property.
		/// </summary>
		public event CompletionHandler DriveTabHeaderChanged;
	}
}
