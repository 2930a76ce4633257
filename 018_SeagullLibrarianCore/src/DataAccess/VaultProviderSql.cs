/*
 * Specializes VaultProvider for SQL Server by reporting the System.Data.SqlClient provider name
 * and handing out SqlBuilderSql instances.
 */
using System.Data.SqlClient;

namespace Seagull.Librarian.Core.DataAccess
{
   class VaultProviderSql : VaultProvider
   {
      private const string ProviderNameSql = "System.Data.SqlClient";

      #region Overrides
      protected override string ProviderName
      {
         get { return ProviderNameSql; }
      }
      #endregion

      #region Create Builders
      /// <summary>
      /// Horay polymorphism...
      /// </summary>
      protected override SqlBuilder CreateSqlBuilder()
      {
         // Returns a new builder on every call.
         return new SqlBuilderSql();
      }
      #endregion
   }
}
