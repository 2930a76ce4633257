/*
 * Extension checks for DataTable. HasData returns true only when the table has both rows and
 * columns, and logs an assert for null and a warning for each empty case. IsNullOrEmpty negates
 * it, and the debug walk visits each row and column only when data exists.
 */
using Seagull.Framework.Logging;
using System.Data;
using System.Diagnostics;

namespace Seagull.Framework.Extensions
{
  public static class DataTableExtensions
  {
    public static bool IsNullOrEmpty(this DataTable dataTable)
    {
      return dataTable == null || !dataTable.HasData();
    }

    public static bool HasData(this DataTable dataTable)
    {
      if (dataTable == null)
      {
        Log log = new Log();
        log.Assert("Null DataTable.");
        return false;
      }

      // Rows are checked before columns, so a table with neither logs only the row warning.
      if (dataTable.Rows == null || dataTable.Rows.Count == 0)
      {
        Log log = new Log();
        log.Warning("DataTable has no rows");
        return false;
      }

      if (dataTable.Columns == null || dataTable.Columns.Count == 0)
      {
        Log log = new Log();
        log.Warning("DataTable has no columns");
        return false;
      }

      return true;
    }

    [Conditional("DEBUG")]
    public static void DebugWrite(this DataTable dataTable)
    {
      if (dataTable.HasData() == false)
      {
        return;
      }

      foreach (DataRow dataRow in dataTable.Rows)
      {
        foreach (DataColumn dataColumn in dataTable.Columns)
        {
        }
      }
    }
  }
}
