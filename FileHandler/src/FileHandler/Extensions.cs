using System.Linq;
using System.Text;
using System.Data;

namespace FileHandler
{
   public static class Extensions
   {
      public static string ToCSV(this DataTable table)
      {
         var result = new StringBuilder();
         
         for (var i = 0; i < table.Columns.Count; i++)
            result.Append(table.Columns[i].ColumnName + (i == table.Columns.Count - 1 ? "" : ";"));
         result.AppendLine();
         
         // The header and every row end with a line break. DBNull values come out as empty
         // fields.
         foreach (DataRow row in table.Rows)
         {
            for (var i = 0; i < table.Columns.Count; i++)
               result.Append(row[i].ToString() + (i == table.Columns.Count - 1 ? "" : ";"));
            result.AppendLine();
         }

         return result.ToString();
      }
   }
}
