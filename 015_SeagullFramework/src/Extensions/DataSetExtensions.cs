/*
 * Extension helpers for DataSet: a test that treats null, missing tables and zero tables alike as
 * empty, and a debug-only walk over the tables.
 */
using System.Data;
using System.Diagnostics;

namespace Seagull.Framework.Extensions
{
  public static class DataSetExtensions
  {
    public static bool IsNullOrEmpty(this DataSet dataSet)
    {
      return dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0;
    }

    /// <summary>
    /// The compiler drops calls to this method, including their argument evaluation, unless DEBUG
    /// is defined.
    /// </summary>
    [Conditional("DEBUG")]
    public static void DebugWrite(this DataSet dataSet)
    {
      if (dataSet.IsNullOrEmpty())
      {
        return;
      }

      foreach (DataTable dataTable in dataSet.Tables)
      {
      }
    }
  }
}
