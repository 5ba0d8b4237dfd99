/*
 * Stores drive identification data as a keyed set of IdentificationValue entries and compares two
 * such sets. Each subclass property is a thin wrapper: its getter reads one fixed key through
 * GetInfo, and its setter stores the string through SetInfo with a fixed language ID and a
 * Comparable flag. Compare and ToString both walk the shared Infos dictionary, so whatever the
 * properties store takes part in matching and in text output, while the byte-array properties do
 * not. Reading a key that was never set yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalbeVan
{
	public abstract class DriveIdentification
	{
		/// <summary>
		/// Keyed by the property name string. It is public, so entries can also be added or read
		/// without the wrapper properties.
		/// </summary>
		public Dictionary<string, IdentificationValue> Infos = new Dictionary<string, IdentificationValue>();
		
		/// <summary>
		/// Never returns null: an unknown key yields a fresh entry with empty Value and LanguageID
		/// and Comparable false.
		/// </summary>
		public IdentificationValue GetInfo(string key)
		{
			if(Infos.ContainsKey(key))
			{
				return Infos[key];
			}
			
			return new IdentificationValue(string.Empty, string.Empty, false);
		}
		
		/// <summary>
		/// Overwrites an existing key rather than adding a duplicate, so setting a property twice
		/// leaves one entry holding the latest value.
		/// </summary>
		protected void SetInfo(string key, IdentificationValue info)
		{
			if (Infos.ContainsKey(key))
			{
				Infos[key] = info;
			}
			else
			{
				Infos.Add(key, info);
			}
		}
		
		/// <summary>
		/// Two objects match only when both hold the same number of entries and every entry here
		/// marked Comparable has an equal Value under the same key there. Non-comparable entries
		/// still count toward the size check. Both dictionaries stay locked while they are walked.
		/// </summary>
		public bool Compare(DriveIdentification info)
		{
			
			lock(Infos)
			{
				lock(info.Infos)
				{
					if (Infos.Count == info.Infos.Count)
					{
						foreach (var key in Infos.Keys)
						{
							// Comparable is read from this side only. A key absent from the other
							// object reads there as an empty string, so it matches only if this
							// side's value is empty too.
							if (GetInfo(key).Comparable && !GetInfo(key).Value.Equals(info.GetInfo(key).Value))
							{
								return false;
							}
						}
						return true;
					}				
					return false;
				}
			}
		}
		
		/// <summary>
		/// Gives the runtime type name, then one line per entry with its key, Value and Comparable.
		/// </summary>
		public override string ToString()
		{
			string temp = GetType() + Environment.NewLine;
			lock(Infos)
			{
				foreach (var key in Infos.Keys)
				{
					temp += key + ", Value:" + GetInfo(key).Value + ", Comparable:" + GetInfo(key).Comparable + Environment.NewLine;
				}
			}
			return temp;
		}
		
		public string ApplicationID
		{
			get
			{
				return GetInfo("ApplicationID").Value;
			}
			set
			{
				SetInfo("ApplicationID", new IdentificationValue( value, "lang_text_dct_0130", true));
			}

		}

    }

	/// <summary>
	/// All of these keys are comparable except CurrentApplicationNumber and CurrentLanguageNumber.
	/// </summary>
	public class MondeoIdentification : DriveIdentification
	{
		/// <summary>
		/// Kept outside Infos, so Compare and ToString never see it.
		/// </summary>
		public byte[] DefineVDB { get; set; }

		public string SWPackageID
		{
			get
			{
				return GetInfo("SWPackageID").Value;
			}
			set
			{
				SetInfo("SWPackageID", new IdentificationValue( value, "lang_text_dct_0122", true));
			}

		}

		public string SWPackageVersion
		{
			get
			{
				return GetInfo("SWPackageVersion").Value;
			}
			set
			{
				SetInfo("SWPackageVersion", new IdentificationValue( value, "lang_text_dct_0123", true));
			}

		}

		public string SWPackageRC
		{
			get
			{
				return GetInfo("SWPackageRC").Value;
			}
			set
			{
				SetInfo("SWPackageRC", new IdentificationValue( value, "lang_text_dct_0124", true));
			}

		}

		public string SWPackageName
		{
			get
			{
				return GetInfo("SWPackageName").Value;
			}
			set
			{
				SetInfo("SWPackageName", new IdentificationValue( value, "lang_text_dct_0125", true));
			}

		}

		public string ApplicationRevision
		{
			get
			{
				return GetInfo("ApplicationRevision").Value;
			}
			set
			{
				SetInfo("ApplicationRevision", new IdentificationValue( value, "lang_text_dct_0131", true));
			}

		}

		public string UUID
		{
			get
			{
				return GetInfo("UUID").Value;
			}
			set
			{
				SetInfo("UUID", new IdentificationValue( value, "lang_text_dct_0342", true));
			}

		}		
		
		public string Info
		{
			get
			{
				return GetInfo("Info").Value;
			}
			set
			{
				SetInfo("Info", new IdentificationValue( value, "lang_text_dct_0343", true));
			}

		}
		
		public string Date
		{
			get
			{
				return GetInfo("Date").Value;
			}
			set
			{
				SetInfo("Date", new IdentificationValue( value, "lang_text_dct_0344", true));
			}

		}
		
		public string CompiledBy
		{
			get
			{
				return GetInfo("CompiledBy").Value;
			}
			set
			{
				SetInfo("CompiledBy", new IdentificationValue( value, "lang_text_dct_0345", true));
			}

		}
				
		/// <summary>
		/// Stored with Comparable false and no language ID, so Compare skips its value.
		/// </summary>
		public string CurrentApplicationNumber
		{
			get
			{
				return GetInfo("CurrentApplicationNumber").Value;
			}
			set
			{
				SetInfo("CurrentApplicationNumber", new IdentificationValue( value, "", false));
			}

		}
		
		public string CurrentLanguageNumber
		{
			get
			{
				return GetInfo("CurrentLanguageNumber").Value;
			}
			set
			{
				SetInfo("CurrentLanguageNumber", new IdentificationValue( value, "", false));
			}

		}
		
		public string SerialNumber
		{
			get
			{
				return GetInfo("SerialNumber").Value;
			}
			set
			{
				SetInfo("SerialNumber", new IdentificationValue( value, "lang_text_dct_0317", true));
			}

		}
    }

	public class MicroIdentification : DriveIdentification
	{
		/// <summary>
		/// Like DefineVDB, this is kept outside Infos and so is neither compared nor printed.
		/// </summary>
		public byte[] MicroAppId { get; set; }
		
		public string MCASWID
		{
			get
			{
				return GetInfo("MCASWID").Value;
			}
			set
			{
				SetInfo("MCASWID", new IdentificationValue( value, "lang_text_dct_0340", true));
			}

		}

		public string MCASWVersion
		{
			get
			{
				return GetInfo("MCASWVersion").Value;
			}
			set
			{
				SetInfo("MCASWVersion", new IdentificationValue( value, "lang_text_dct_0341", true));
			}

		}

		public string APISWID
		{
			get
			{
				return GetInfo("APISWID").Value;
			}
			set
			{
				SetInfo("APISWID", new IdentificationValue( value, "lang_text_dct_0338", true));
			}

		}

		public string APISWVersion
		{
			get
			{
				return GetInfo("APISWVersion").Value;
			}
			set
			{
				SetInfo("APISWVersion", new IdentificationValue( value, "lang_text_dct_0126", true));
			}

		}

		public string PowerSWID
		{
			get
			{
				return GetInfo("PowerSWID").Value;
			}
			set
			{
				SetInfo("PowerSWID", new IdentificationValue( value, "lang_text_dct_0339", true));
			}

		}

		public string PowerSWVersion
		{
			get
			{
				return GetInfo("PowerSWVersion").Value;
			}
			set
			{
				SetInfo("PowerSWVersion", new IdentificationValue( value, "lang_text_dct_0128", true));
			}

		}

		public string ApplicationRevision
		{
			get
			{
				return GetInfo("ApplicationRevision").Value;
			}
			set
			{
				SetInfo("ApplicationRevision", new IdentificationValue( value, "lang_text_dct_0131", true));
			}

		}

		public string APIFirmwareInterface
		{
			get
			{
				return GetInfo("APIFirmwareInterface").Value;
			}
			set
			{
				SetInfo("APIFirmwareInterface", new IdentificationValue( value, "lang_text_dct_0127", true));
			}

		}

		public string Date
		{
			get
			{
				return GetInfo("Date").Value;
			}
			set
			{
				SetInfo("Date", new IdentificationValue( value, "lang_text_dct_0344", true));
			}

		}

		public string Time
		{
			get
			{
				return GetInfo("Time").Value;
			}
			set
			{
				SetInfo("Time", new IdentificationValue( value, "lang_text_dct_0346", true));
			}

		}

		public string FB1
		{
			get
			{
				return GetInfo("FB1").Value;
			}
			set
			{
				SetInfo("FB1", new IdentificationValue( value, "lang_text_dct_FB_TODO", true));
			}

		}

		public string FB2
		{
			get
			{
				return GetInfo("FB2").Value;
			}
			set
			{
				SetInfo("FB2", new IdentificationValue( value, "lang_text_dct_FB_TODO", true));
			}

		}

		public string FB3
		{
			get
			{
				return GetInfo("FB3").Value;
			}
			set
			{
				SetInfo("FB3", new IdentificationValue( value, "lang_text_dct_FB_TODO", true));
			}

		}

		public string FB4
		{
			get
			{
				return GetInfo("FB4").Value;
			}
			set
			{
				SetInfo("FB4", new IdentificationValue( value, "lang_text_dct_FB_TODO", true));
			}

		}

		public string FB5
		{
			get
			{
				return GetInfo("FB5").Value;
			}
			set
			{
				SetInfo("FB5", new IdentificationValue( value, "lang_text_dct_FB_TODO", true));
			}

		}
    }

	/// <summary>
	/// This class has no byte-array field, so two MCA identifications differ only in the keyed
	/// entries they have set.
	/// </summary>
	public class MCAIdentification : DriveIdentification
	{
		public string MCASWID
		{
			get
			{
				return GetInfo("MCASWID").Value;
			}
			set
			{
				SetInfo("MCASWID", new IdentificationValue( value, "lang_text_dct_0340", true));
			}

		}

		public string MCASWVersion
		{
			get
			{
				return GetInfo("MCASWVersion").Value;
			}
			set
			{
				SetInfo("MCASWVersion", new IdentificationValue( value, "lang_text_dct_0341", true));
			}

		}

		public string APISWID
		{
			get
			{
				return GetInfo("APISWID").Value;
			}
			set
			{
				SetInfo("APISWID", new IdentificationValue( value, "lang_text_dct_0338", true));
			}

		}

		public string APISWVersion
		{
			get
			{
				return GetInfo("APISWVersion").Value;
			}
			set
			{
				SetInfo("APISWVersion", new IdentificationValue( value, "lang_text_dct_0126", true));
			}

		}

		public string ApplicationRevision
		{
			get
			{
				return GetInfo("ApplicationRevision").Value;
			}
			set
			{
				SetInfo("ApplicationRevision", new IdentificationValue( value, "lang_text_dct_0131", true));
			}

		}

		public string DeviceType
		{
			get
			{
				return GetInfo("DeviceType").Value;
			}
			set
			{
				SetInfo("DeviceType", new IdentificationValue( value, "lang_text_device_scan_0008", true));
			}

		}
		
		/// <summary>
		/// True when MCASWVersion parses as an integer of at least 15. For example, "15" gives true
		/// and "14" gives false. A missing or non-integer value such as "1.5" fails TryParse,
		/// leaves ver at 0 and gives false.
		/// </summary>
		public bool ParameterCopyEnabled
		{
			get
			{
				int ver = 0;
				int.TryParse(this.MCASWVersion, out ver);
				
				if(ver >= 15)
					return true;
				else
					return false;
			}
		}
	}
}
