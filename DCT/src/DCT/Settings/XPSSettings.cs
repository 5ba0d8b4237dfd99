/*
 * Holds the print window's zoom and its maximum pages across in memory. The values are loaded from
 * application settings during base construction and copied back to those settings when Save is
 * called.
 */
using App.Drives;
namespace DCT.Settings
{
	public class XPSSettings : UserSettingHandler
	{
		private int _printWindowMaxPagesAcross;
		/// <summary>
		/// Initial value only; LoadSettings, called by the base constructor, replaces it with the
		/// stored value.
		/// </summary>
		private double _printWindowZoom = ConstantPool.ReadDouble(29515);
		public double PrintWindowZoom
		{
			get
			{
				return this._printWindowZoom;
			}
			// Setters change only the in-memory value, which is written to settings only through
			// Save.
			set
			{
				this._printWindowZoom = value;
			}
		}
		public int PrintWindowMaxPagesAcross
		{
			get
			{
				return this._printWindowMaxPagesAcross;
			}
			set
			{
				this._printWindowMaxPagesAcross = value;
			}
		}
		public override void LoadSettings()
		{
			this._printWindowZoom = global::DCT.Properties.Settings.Default.PrintWindowZoom;
			this._printWindowMaxPagesAcross = global::DCT.Properties.Settings.Default.PrintWindowMaxPagesAcross;
		}
		public override void SaveSettings()
		{
			global::DCT.Properties.Settings.Default.PrintWindowZoom = this._printWindowZoom;
			global::DCT.Properties.Settings.Default.PrintWindowMaxPagesAcross = this._printWindowMaxPagesAcross;
		}
	}
}
