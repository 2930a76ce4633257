/*
 * Abstract base holding a driver's description, file, file version and provider type. Only derived
 * classes can set these values, through the protected setters.
 */
using System.Data.Common;
using System.Data.Odbc;
using System.IO;
using System.Diagnostics;

namespace Seagull.Framework.Utility
{
  public abstract class DatabaseDriverDescriptorBase : IDatabaseDriverDescriptor
  {
    #region IDatabaseDriverDescriptor Members

    public string Description { get; protected set; }

    public FileInfo FileInfo { get; protected set; }

    public FileVersionInfo FileVersionInfo { get; protected set; }

    public DataProviderTypeInfo ProviderTypeInfo { get; protected set; }

    #endregion
  }
}
