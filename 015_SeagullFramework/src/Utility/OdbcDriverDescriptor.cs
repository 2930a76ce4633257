using Microsoft.Win32;
using Seagull.Framework.Properties;
using System;
using System.Diagnostics;
using System.IO;

namespace Seagull.Framework.Utility
{
  /// <summary>
  /// Wraps an ODBC driver registry entry (HKLM\SOFTWARE\ODBC\ODBCINST.INI\&lt;driver name&gt;).
  /// </summary>
  public class OdbcDriverDescriptor : DatabaseDriverDescriptorBase
  {
    private const string _subkeyPath = @"SOFTWARE\ODBC\ODBCINST.INI\{0}";

    private static readonly RegistryKey _regKey = Registry.LocalMachine;

    public OdbcDriverDescriptor(string name)
    {
      Description = name;

      ProviderTypeInfo = new DataProviderTypeInfo
      {
        ProviderType = DataProviderTypeInfo.DataProviderType.Odbc,
        Name = string.Format(Resources.Odbc_Format, Environment.Is64BitProcess ? 64 : 32),
      };

      // As with OLE DB providers, a driver without a readable Driver path makes construction throw.
      Path = RegistryUtility.GetStringFromSubKey(_regKey, string.Format(_subkeyPath, name), "Driver", null);
      FileInfo = new FileInfo(Path);
      FileVersionInfo = FileVersionInfo.GetVersionInfo(Path);
    }

    public string Path { get; private set; }
  }
}
