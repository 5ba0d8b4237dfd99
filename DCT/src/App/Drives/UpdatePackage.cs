/*
 * Describes one update package as plain settable properties with no checks: its kind, the URL it
 * comes from and its size in bytes.
 */
using System;

namespace App.Drives
{
	public class UpdatePackage
	{
		public enum UpdateKind
		{
			Standard,
			Incremental,
			File,
			LanguageFile
		}

		public UpdatePackage()
		{

		}

		/// <summary>
		/// A new instance has Type Standard, because that is the enum's zero value, and SizeInBytes
		/// 0.
		/// </summary>
		private UpdatePackage.UpdateKind type;
		private string updatePackageUrl;
		private long sizeInBytes;
		public UpdatePackage.UpdateKind Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}
		public string UpdatePackageURL
		{
			get
			{
				return this.updatePackageUrl;
			}
			set
			{
				this.updatePackageUrl = value;
			}
		}

		public long SizeInBytes
		{
			get
			{
				return this.sizeInBytes;
			}
			set
			{
				this.sizeInBytes = value;
			}
		}
	}
}
