using System.Diagnostics;
using System.IO;

namespace Seagull.Framework.Utility
{
  /// <summary>
  /// An installed database driver or provider: its description, its file and the kind of provider.
  /// </summary>
  public interface IDatabaseDriverDescriptor
  {
    string Description { get; }

    FileInfo FileInfo { get; }

    FileVersionInfo FileVersionInfo { get; }

    DataProviderTypeInfo ProviderTypeInfo { get; }
  }
}
