/*
 * Holds text state for the whole process: the current language, a lazily created system provider
 * that reads language.bin beside the executing assembly, and a cache of application text providers
 * keyed by identification bytes. Setting CurrentLanguageString updates CurrentLanguage.
 * TextProviderBase instances compare themselves against CurrentLanguage to drop their cached
 * tables. Failures while building a provider are logged as warnings, and the caller then gets
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CommUtils;
using GalbeVan.VCX_RENLATOR;
using RendaNia;
using RendaNia.EventReporting;
using FileHandler;

namespace GalbeVan.DeviceTexts
{
	public static class DeviceTextManager
	{
        /// <summary>
        /// When true, ConvPairTable.GetText may replace a pair's stored text with a row from
        /// GeneralTextProvider.
        /// </summary>
        public static bool UseAppLanguageWithDrive { get; set; }

		#region Private members
		private static CommUtils.Language _currentLanguage = CommUtils.Language.Unknown;
		private static string _currentLanguageString = string.Empty;
		private static Dictionary<byte[], IApplicationTextProvider> _applicationTextProviders = new Dictionary<byte[], IApplicationTextProvider>();
		private static ITextProvider _systemTextProvider = null;
		#endregion

		public static ITextProvider GeneralTextProvider
		{
			get
			{
				// If construction throws, the field stays null, so every later access tries again
				// and logs another warning.
				if (_systemTextProvider == null)
				{
					try
					{
						_systemTextProvider = new SystemTextProvider(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "language.bin"));
					}
					catch (Exception ex)
					{
                        EventStorage.AddEvent(new DCTEvent("Could not initialize VCX language provider." + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Warning));					
					}
				}
				return _systemTextProvider;
			}
		}

		/// <summary>
		/// Tries a RENLATOR package with texts first, then a DCT-compatible VCX package matched by
		/// DefineVDB; only a found provider is cached, so misses are searched again each call.
		/// </summary>
		public static IApplicationTextProvider GetApplicationTextProvider(byte[] identification)
		{
			if (identification == null)
				return null;

			if (_applicationTextProviders.ContainsKey(identification))
			{
				return _applicationTextProviders[identification];
			}
			IApplicationTextProvider provider = null;
			try
			{
				DriveFileInfo info = new DriveFileInfo();
				info.Identification.MicroAppId = identification;
				PackageWrapper wrapper = PackageManager.FindRENLATORPackage(info);
				// A RENLATOR package without texts is skipped, and the same bytes are tried next
				// as DefineVDB against VCX packages.
				if (wrapper != null && wrapper.RENLATORFile.IdentificationInfo.ContainsTexts)
				{
                    provider = new ApplicationTextProvider(wrapper.RENLATORFile);

					_applicationTextProviders.Add(identification, provider);
					return provider;
				}
			
				//If no matching RENLATORPackages were found. Try looking for VCX packages (that are comaptible with DCT 4)
				info.Identification.MicroAppId = null;
				info.Identification.DefineVDB = identification;
				wrapper = PackageManager.FindVCXPackage(info);
				if (wrapper != null && wrapper.VCXFile.RootFolder.DCTCompatible)
				{
					provider = new ApplicationTextProvider(wrapper.VCXFile);

					_applicationTextProviders.Add(identification, provider);
					return provider;
				}
			}
			catch (Exception ex)
			{
				EventStorage.AddEvent(new DCTEvent("Could not initialize VCX language provider." + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Warning));					
			}
			return provider;
		}

		#region Static properties
		public static CommUtils.Language CurrentLanguage
		{
			get { return _currentLanguage; }
		}

		/// <summary>
		/// The current DCT language. String presentation.
		/// </summary>
		public static string CurrentLanguageString
		{
			get { return _currentLanguageString; }
			set
			{
				// The .xml suffix is stripped before comparing, so a name with and without it
				// counts as the same value and does not reparse the language.
				if (!_currentLanguageString.Equals(value.Replace(".xml", "")))
				{
					_currentLanguageString = value.Replace(".xml", "");
					_currentLanguage = WelvoviaDefinitions.LanguageStringToEnum(_currentLanguageString);
				}
			}
		}
		#endregion
	}
}
