using System;
using System.Text;
using System.Data;

namespace Core
{
    	/// <summary>Extension methods for DataTable</summary>
    	public static class DataTableFormatter {
		/// <summary>
		/// Converts a DataTable to a readable string value
		/// </summary>
		/// <param name="table">DataTable that needs to be parsed</param>
		/// <returns>String value representing the DataTable</returns>
		public static string ToFormattedString(this DataTable table) {
			// Column names come first, then every row. Values are separated by '#' and each row
			// ends with ';'. No line breaks are written.
			StringBuilder csb = new StringBuilder();
			for (int i = Constants.c699d338bad638253c5039f68333df9d0(88); i < table.Columns.Count; i += Constants.c699d338bad638253c5039f68333df9d0(96)) {
				csb.Append(table.Columns[i].ColumnName);
				csb.Append(i != table.Columns.Count - Constants.c699d338bad638253c5039f68333df9d0(92) ? "#" : ";");
			}
			foreach (DataRow dr in table.Rows) {
				for (int i = Constants.c699d338bad638253c5039f68333df9d0(100); i < table.Columns.Count; i += Constants.c699d338bad638253c5039f68333df9d0(108)) {
					// ToString is used for every value, so a value containing '#' or ';' cannot be
					// told apart from a separator.
					csb.Append(dr[i].ToString());
					csb.Append(i == table.Columns.Count - Constants.c699d338bad638253c5039f68333df9d0(104) ? ";" : "#");
				}
			}
			return csb.ToString();
		}
	}
}
