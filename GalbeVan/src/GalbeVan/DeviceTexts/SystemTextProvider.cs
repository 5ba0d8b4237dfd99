using System;
using System.Data;
using FileHandler;

namespace GalbeVan.DeviceTexts
{
	/// <summary>
	/// Provides language files from system package
	/// </summary>
	public class SystemTextProvider : TextProviderBase
	{
		private VCX _VCXPackage;

		/// <summary>
		/// System package file constructor
		/// </summary>
		/// <param name="VCXPath">Path to VCX package</param>
		public SystemTextProvider(string VCXPath)
		{
			_VCXPackage = new VCX(VCXPath, true);
		}

		/// <summary>
		/// System package file constructor. Uses already constructed VCX-file.
		/// </summary>
		/// <param name="VCX">Already constructed VCX package</param>
		public SystemTextProvider(VCX VCX)
		{
			_VCXPackage = VCX;
		}

		/// <summary>
		/// A non-null cached table is returned as is; the base class nulls it when the language
		/// changes.
		/// </summary>
		protected override bool GetTextTable(TextType type, ref DataTable table)
		{
			if (table == null)
			{
				const string langPrefix = "lang-";
				const string textFile = "/texts.vdb";
				const string helpTextFile = "/helptexts.vdb";

				string fileStr = string.Empty;
				switch (type)
				{
					case TextType.Text:
						fileStr = textFile;
						break;
					case TextType.HelpText:
						fileStr = helpTextFile;
						break;
					default:
						return false;
				}

				try
				{
					DataTable td = null;

					foreach (VCXFileSystemElement s in ((VCXFileSystemElement)_VCXPackage.RootFolder).Children)
					{
						// Language folders are named by the prefix plus the numeric language
						// value; a later matching file overwrites an earlier one.
						if (s is VCXPackage && s.Path.Equals(langPrefix + (int)_currentLanguage))
						{
							foreach (VCXFileSystemElement f in s.Children)
							{
								if (f is VCXFile && f.Path.Contains(fileStr))
								{
									VDBFile file = new VDBFile(((VCXFile)f).Content);
									table = file.FileContent.Tables[0];
								}
							}
						}
						if (s is VCXPackage && s.Path.Equals(langPrefix + (int)_defaultLanguage))
						{
							foreach (VCXFileSystemElement f in s.Children)
							{
								if (f is VCXFile && f.Path.Contains(fileStr))
								{
									VDBFile file = new VDBFile(((VCXFile)f).Content);
									td = file.FileContent.Tables[0];
								}
							}
						}
					}

					switch (type)
					{
						case TextType.Text:
							_defaultTextTable = td;
							break;
						case TextType.HelpText:
							_defaultHelpTextTable = td;
							break;
					}

					// Return table if program has textfile for current language
					if (table != null)
					{
						return true;  
					}

					// Or return default language file
					if (td != null)
					{
						table = td;
						return true;
					}
				}
				catch (Exception)
				{

				}
				return false;
			}
			return true;
		}
	}
}
