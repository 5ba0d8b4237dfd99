/*
 * Base for groups of user settings that copy their values to and from the application's
 * Settings.Default. Loading happens in the constructor and saving through Save. A configuration
 * error in either step removes the corrupt settings file and records an event.
 */
using System.Configuration;
using System.IO;
using App.Drives;
using RendaNia.EventReporting;
namespace DCT.Settings
{
	public abstract class UserSettingHandler
	{
		public abstract void LoadSettings();
		public abstract void SaveSettings();
		/// <summary>
		/// C# runs a derived class's field initializers before this constructor, so values set by
		/// LoadSettings replace those initial values.
		/// </summary>
		public UserSettingHandler()
		{
			try
			{
				this.LoadSettings();
			}
			catch (ConfigurationErrorsException ex)
			{
				this.HandleException(ex);
			}
		}
		/// <summary>
		/// The values must be copied into Settings.Default before its Save persists them.
		/// </summary>
		public void Save()
		{
			try
			{
				this.SaveSettings();
				global::DCT.Properties.Settings.Default.Save();
			}
			catch (ConfigurationErrorsException ex)
			{
				this.HandleException(ex);
			}
		}
		/// <summary>
		/// The file name comes from the exception or else from its inner exception. An empty name
		/// fails File.Exists, so nothing is deleted; the settings are not reloaded afterwards.
		/// </summary>
		private void HandleException(ConfigurationErrorsException ex)
		{
			string text = "";
			if (!string.IsNullOrEmpty(ex.Filename))
			{
				text = ex.Filename;
			}
			else
			{
				ConfigurationErrorsException ex2 = ex.InnerException as ConfigurationErrorsException;
				if (ex2 != null)
				{
					if (!string.IsNullOrEmpty(ex2.Filename))
					{
						text = ex2.Filename;
					}
				}
			}
			if (File.Exists(text))
			{
				File.Delete(text);
				EventStorage.AddEvent(new DCTEvent("Settings file is corrupt, creating new settings file.", (DCTEvent.EventType)ConstantPool.ReadInt32(29511)));
			}
		}
	}
}
