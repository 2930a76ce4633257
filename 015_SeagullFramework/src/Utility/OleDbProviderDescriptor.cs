/*
 * Describes an OLE DB provider registered under a class ID. The constructor records the
 * description and the provider type, then reads the provider's server path, ProgID and
 * version-independent ProgID from HKEY_LOCAL_MACHINE, and loads file and version details for that
 * path.
 */
using Microsoft.Win32;
using Seagull.Framework.Logging;
using Seagull.Framework.Properties;
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;

namespace Seagull.Framework.Utility
{
  /// <summary>
  /// Wraps an OLE DB registry entry
  /// </summary>
  public class OleDbProviderDescriptor : DatabaseDriverDescriptorBase
  {
    #region Private Constants

    /// <summary>
    /// {0} is replaced with ClsId; for example, clsId "{X}" gives
    /// SOFTWARE\Classes\CLSID\{X}\InprocServer32.
    /// </summary>
    private const string _subkeyPath = @"SOFTWARE\Classes\CLSID\{0}\InprocServer32";
    private const string _subkeyProgId = @"SOFTWARE\Classes\CLSID\{0}\ProgID";
    private const string _subkeyVersionIndependentProgId = @"SOFTWARE\Classes\CLSID\{0}\VersionIndependentProgID";

    #endregion

    #region Private Data Memebers

    /// <summary>
    /// Shared by all instances, so every lookup is made relative to HKEY_LOCAL_MACHINE.
    /// </summary>
    private static readonly RegistryKey _regKey = Registry.LocalMachine;

    #endregion

    #region Constructor

    public OleDbProviderDescriptor(string description, string clsId)
    {
      Description = description;
      ClsId = clsId;

      // Name is formatted with 64 in a 64-bit process and with 32 otherwise.
      ProviderTypeInfo = new DataProviderTypeInfo
      {
        ProviderType = DataProviderTypeInfo.DataProviderType.OleDb,
        Name = string.Format(Resources.OleDb_Format, Environment.Is64BitProcess ? 64 : 32),
      };

      // Runs last, so ClsId is already set when the registry paths are built.
      LoadRegistryData();
    }

    #endregion

    #region Properties

    public string ClsId { get; private set; }

    public string Path { get; private set; }

    public string ProgId { get; private set; }

    public string VersionIndependentProgId { get; private set; }

    #endregion

    #region Private Methods

    private void LoadRegistryData()
    {
      // Path is read first because FileInfo and FileVersionInfo below are both built from it.
      Path = RegistryUtility.GetStringFromSubKey(_regKey, string.Format(_subkeyPath, ClsId), null, null);

      FileInfo = new FileInfo(Path);
      FileVersionInfo = FileVersionInfo.GetVersionInfo(Path);

      ProgId = RegistryUtility.GetStringFromSubKey(_regKey, string.Format(_subkeyProgId, ClsId), null, null);
      VersionIndependentProgId = RegistryUtility.GetStringFromSubKey(_regKey, string.Format(_subkeyVersionIndependentProgId, ClsId), null, null);
    }

    #endregion
  }
}
