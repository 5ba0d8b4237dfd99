/*
 * Builds a GalbeVan.TargetInfo from one record of a parameter project file. The file is loaded
 * through ParameterSource, a group is picked and its item list is taken, and the group is
 * released. A ParameterRecord is then read for seventeen strings at keys from ResourceReader. The
 * strings are parsed into TargetInfo, and version data is attached to it depending on the drive
 * model type. Any failed step reports to a fresh ErrorCollector and returns null.
 */
#region

using System;
using System.Collections.Generic;
using GalbeVan;

#endregion

namespace App
{
	/// <summary>
	/// Reads the target information out of a parameter project file
	/// </summary>
	public partial class TargetInfoReader : ITargetResolver
	{
		/// <summary>
		/// String keys are read from resources 12993, 12997 and so on in steps of four, so index 2
		/// uses 13001 and index 16 uses 13057.
		/// </summary>
		private const int FirstFieldKey = 12993;
		private const int FieldKeyStep = 4;
		private const int FieldCount = 17;

		private readonly ParameterSource source;

		public TargetInfoReader(ParameterSource source)
		{
			this.source = source;
		}

		/// <summary>
		/// Analyze the project file to extract data
		/// </summary>
		/// <param name="fileName">name of the file to analyze</param>
		/// <returns>null, if analyze fails or TargetInfo</returns>
		public GalbeVan.TargetInfo Resolve(string fileName)
		{
			// A new collector is created for each call, so errors are not kept between calls.
			IErrorHandler errors = new ErrorCollector();
			IList<ParameterEntry> projectList;

			// analyze project file
			if (!source.LoadProjectFile(fileName, out projectList, ResourceReader.ReadInt32(12949) != 0))
			{
				errors.Error(DCT_TRNSLTR_ERRORS.ERROR_101.GetDescription());
				return null;
			}

			// The project entry is chosen by an index taken from resource 12953, and the flag
			// comes from resource 12957.
			ParameterGroup group = source.GetGroup(projectList[ResourceReader.ReadInt32(12953)], ResourceReader.ReadInt32(12957) != 0);
			if (group == null)
			{
				errors.Error(StringResources.ReadString(20443));
				return null;
			}
			if (!group.IsLoaded)
			{
				group.Load();
			}

			IList<ParameterItem> items;
			// Because of short-circuiting, Count is only checked when TryGetItems succeeds. The
			// list must hold more items than the value read from resource 12961.
			if (!group.TryGetItems(out items) || items.Count <= ResourceReader.ReadInt32(12961))
			{
				group.Release();
				errors.Error(StringResources.ReadString(20291));
				return null;
			}
			// The group is released on both the failure path and the success path. The items list
			// is still used after this point.
			group.Release();

			if (!(items[ResourceReader.ReadInt32(12965)] is ParameterRecord))
			{
				errors.Error(StringResources.ReadString(20108));
				return null;
			}
			ParameterRecord record = (ParameterRecord)items[ResourceReader.ReadInt32(12969)];

			// read out strings
			string[] fields = new string[FieldCount];
			for (int index = 0; index < FieldCount; index++)
			{
				// The result of TryGetString is not checked, so a missing string only shows up
				// later as a failed parse or an empty value.
				record.TryGetString(out fields[index], (uint)ResourceReader.ReadInt32(FirstFieldKey + index * FieldKeyStep));
			}
			string strdevType = fields[0];
			string udid = fields[1];
			string drvModelType = fields[2];
			string iosInfoLeft = fields[3];
			string iosInfoRight = fields[4];
			string versionInfo = fields[5];
			string stationText = fields[6];
			string langVerL = fields[7];
			string objectNumberText = fields[9];
			string displayName = fields[10];
			string caption = fields[11];
			string heading = fields[12];
			string footer = fields[13];
			string firstSetting = fields[14];
			string secondSetting = fields[15];
			string microAppBase64 = fields[16];

			// convert
			int driverType;
			// The driver type and language version must parse, or the call fails; the bad text
			// goes at the start of the error message.
			if (!Int32.TryParse(strdevType, out driverType))
			{
				errors.Error(strdevType + ERRORS_TUFINTERPRETER.ERROR_110.GetDescription());
				return null;
			}
			ushort languageVersionNumber;
			if (!UInt16.TryParse(langVerL, out languageVersionNumber))
			{
				errors.Error(langVerL + ERRORS_TUFINTERPRETER.ERROR_110.GetDescription());
				return null;
			}

			int ednetStationLeft;
			int ednetObjectNumber;
			int ednetIndex = ResourceReader.ReadInt32(12985);
			// TryParse results are ignored here, so unparsable station or object number text
			// becomes 0.
			Int32.TryParse(stationText, out ednetStationLeft);
			Int32.TryParse(objectNumberText, out ednetObjectNumber);

			GalbeVan.TargetInfo infos = new GalbeVan.TargetInfo(driverType,
											  udid, drvModelType,
											  iosInfoLeft, iosInfoRight,
											  versionInfo,
											  ednetStationLeft,
											  languageVersionNumber,
											  ednetIndex, ednetObjectNumber);

			// Both objects take the same display name. The caption goes to Caption on one and to
			// StringSetting05 on the other.
			LocalizedStrings strings = new LocalizedStrings();
			RestoreSettings settings = new RestoreSettings();
			strings.DisplayName = displayName;
			settings.DisplayName = displayName;
			strings.Caption = caption;
			settings.StringSetting05 = caption;
			strings.Heading = heading;
			strings.Footer = footer;
			settings.StringSetting01 = firstSetting;
			settings.StringSetting02 = secondSetting;
			// The base64 text is decoded twice, so each object gets its own array. Malformed
			// base64 throws FormatException and is not caught here.
			if (!string.IsNullOrEmpty(microAppBase64))
			{
				strings.MicroAppId = Convert.FromBase64String(microAppBase64);
				settings.DefineVDB = Convert.FromBase64String(microAppBase64);
			}

			// The drive model type picks what is attached: the restore settings for one resource
			// value, an empty LocalizedStringsView for another, and the localized strings
			// otherwise.
			if (infos.DriveModelType == ResourceReader.ReadInt32(13061))
			{
				infos.VersionInfos = settings;
			}
			else if (infos.DriveModelType == ResourceReader.ReadInt32(13065))
			{
				infos.VersionInfos = new LocalizedStringsView();
			}
			else
			{
				infos.VersionInfos = strings;
			}

			return infos;
		}
	}
}
