using System.Data.SqlClient;
using System.IO;
using Seagull.Framework.Logging;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core
{
   public static class Constants
   {
      #region Static fields
      public static readonly string VaultPrefix = string.Format( "lib{0}" , ':' );
      /// <summary>
      /// Static initializers run in textual order, so VaultPrefix must stay above this line.
      /// </summary>
      public static readonly string VaultRootString = VaultPrefix + "//";
      public static readonly int VaultRootLength = VaultRootString.Length;
      #endregion
   }
}
