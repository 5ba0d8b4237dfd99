namespace DCT {
	/// <summary>
	/// ILO-olio, jonka voi ottaa x:Class -määrityksillä XAML-tiedostosta.
	/// </summary>
	[System.Serializable()]
	public class DummyILO : ItemListObject {
		/// <summary>
		/// Muodostaja.
		/// </summary>
		public DummyILO() : base(null, null) {
		}
	} // DummyILO
}
