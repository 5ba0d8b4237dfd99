/*
 * Immutable entry of a DriveIdentification. Compare checks its Value only when Comparable is true.
 */
namespace GalbeVan
{
	public class IdentificationValue
	{
		public string Value { get; private set; }
		public string LanguageID { get; private set; }
		public bool Comparable { get; private set; }
	
		public IdentificationValue(string value, string languageID, bool comparable)
		{
			this.Value = value;
			this.LanguageID = languageID;
			this.Comparable = comparable;
		}
	}
}
