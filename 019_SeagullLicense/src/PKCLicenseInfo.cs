/*
 * Holds the product-key license record, sends it to and from JSON, and compares two records. A new
 * or deserializing instance is first filled with defaults by Initialize. ToJson runs OnValidate
 * before it writes, but FromJson does not validate. Enum and date values are not written directly:
 * they go through string properties, which convert them with the shared date helpers at the end of
 * the class. Those helpers use sentinel defaults, so a value still at its default can be left out
 * of the output and restored from the default when read back.
 */
using Seagull.Framework.Logging;
using System;
using Seagull.Framework.Serialization;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Linq;
using System.Text;
using Seagull.Framework.Utility;
using System.Runtime.Serialization;

namespace Seagull.License
{
  /// <summary>
  /// Only members marked DataMember are serialized, so the enum and DateTime properties reach JSON
  /// only through their string twins further down.
  /// </summary>
  [DataContract]
  public sealed class PKCLicenseInfo
  {
    #region Constants

    public const int MinmumSupportedVersion = 1110;
    /// <summary>
    /// Masking and validation both rely on this length; a dashed key such as 4-4-4-4 groups still
    /// passes validation once its dashes are removed.
    /// </summary>
    public const int PKCStringLengthNoDashes = 16;
    /// <summary>
    /// The .NET "u" format is the universal sortable pattern yyyy-MM-dd HH:mm:ssZ, which gives
    /// second precision and a trailing Z.
    /// </summary>
    public const string DateTimeStringFormat = "u";
    /// <summary>
    /// MaxValue stands for "no expiration"; HasLicenseExpirationDate and IsProvisionalLicense test
    /// against it.
    /// </summary>
    public static readonly DateTime DefaultExpirationDateTimeValue = DateTime.MaxValue;
    /// <summary>
    /// MinValue stands for "no maintenance expiration", the opposite end from the expiration
    /// sentinel above.
    /// </summary>
    public static readonly DateTime DefaultMaintenanceExpirationDateTimeValue = DateTime.MinValue;

    #endregion Constants

    #region Constructors

    public PKCLicenseInfo()
    {
      this.Initialize();
    }

    #endregion Constructors

    #region Methods

    private void OnValidate()
    {
      if (string.IsNullOrEmpty(this.Pkc)) { throw new ArgumentNullException(PropertyUtility.GetPropertyName(() => this.Pkc)); }

      // Dashes are removed before counting, so a 16-character key passes with or without
      // separators, while a 15-character key fails.
      if (this.Pkc.Replace("-", "").Length != PKCStringLengthNoDashes) { throw new ArgumentException(string.Format("The string length should be {0}.", PKCStringLengthNoDashes), PropertyUtility.GetPropertyName(() => this.Pkc)); }

      if (string.IsNullOrEmpty(this.MaxSupportedProductVersionString)) { throw new ArgumentNullException(PropertyUtility.GetPropertyName(() => this.MaxSupportedProductVersionString)); }

      if (string.IsNullOrEmpty(this.EditionString)) { throw new ArgumentNullException(PropertyUtility.GetPropertyName(() => this.EditionString)); }

      // Only negative values are rejected; a non-negative number that matches no Edition member
      // still passes.
      if (this.Edition < 0) { throw new InvalidEnumArgumentException(PropertyUtility.GetPropertyName(() => this.Edition), this.Edition, typeof(LicenseConstants.Edition)); }

      // This rejects versions below the minimum, for example 1109, while 1110 itself passes;
      // Initialize already sets this minimum as the default.
      if (this.MaxSupportedProductVersion < MinmumSupportedVersion) { throw new ArgumentOutOfRangeException(PropertyUtility.GetPropertyName(() => this.MaxSupportedProductVersion)); }
    }

    public string ToJson()
    {
      // Validation throws before anything is written, so an incomplete record never produces JSON.
      this.OnValidate();
      return JsonSerializer.ToString(this, null, Encoding.UTF8);
    }

    public static PKCLicenseInfo FromJson(string pkcLicenseInfoJson)
    {
      // No validation runs here; a payload missing the PKC or the edition still deserializes, with
      // absent members left at their Initialize defaults.
      PKCLicenseInfo localPkcLicenseInfo = JsonSerializer.FromString<PKCLicenseInfo>(pkcLicenseInfoJson, Encoding.UTF8);
      return localPkcLicenseInfo;
    }

    public static string FormatProductKeyCode(string productKeyCode)
    {
      // Only an undashed 16-character key is masked; null, blank, dashed or wrong-length input is
      // returned unchanged.
      if (!string.IsNullOrWhiteSpace(productKeyCode) && productKeyCode.Length == PKCStringLengthNoDashes && !productKeyCode.Contains("-"))
      {
        // The first 12 characters are hidden and the last 4 are kept, so "ABCDEFGH1234WXYZ"
        // becomes "****-****-****-WXYZ".
        return string.Format("****-****-****-{0}", productKeyCode.Substring(12, 4));
      }
      return productKeyCode;
    }

    [OnDeserializing]
    void OnDeserializingMethod(StreamingContext context)
    {
      // This runs before members are read, which gives fields absent from the input the same
      // defaults the constructor would set.
      Initialize();
    }

    private void Initialize()
    {
      this.ProvisionalExpirationDate = DefaultExpirationDateTimeValue;
      this.LicenseExpirationDate = DefaultExpirationDateTimeValue;
      // LastActivationDateString has no default to compare against, so this value is still written
      // out, as a MinValue timestamp.
      this.LastActivationDate = DateTime.MinValue;
      this.MaintenanceExpirationDate = DefaultMaintenanceExpirationDateTimeValue;
      this.LastModifiedTime = DateTime.MinValue;
      this.Language = LicenseConstants.LanguageTier.International;
      this.RegionForResale = LicenseConstants.LicensedRegion.All;
      // Starting at the minimum lets a freshly constructed record pass the version check in
      // OnValidate.
      this.MaxSupportedProductVersion = PKCLicenseInfo.MinmumSupportedVersion;
    }

    #endregion

    #region Properties

    private static Log _log = new Log();

    [DataMember(Name = "Users")]
    public int Users { get; set; }

    [DataMember(Name = "Upgrade")]
    public bool Upgrade { get; set; }

    [DataMember(Name = "Backup")]
    public bool Backup { get; set; }

    [DataMember(Name = "NotForResale")]
    public bool NotForResale { get; set; }

    [DataMember(Name = "Maintenance")]
    public int Maintenance { get; set; }

    [DataMember(Name = "SerialCode")]
    public uint SerialCode { get; set; }

    [DataMember(Name = "AddOnModules")]
    public int AddOnModules { get; set; }

    [DataMember(Name = "PKC")]
    public string Pkc { get; set; }

    [DataMember(Name = "BlsHardwareHash")]
    public uint BlsHardwareHash { get; set; }

    [DataMember(Name = "MaxSupportedProductVersion")]
    public int MaxSupportedProductVersion { get; set; }

    [DataMember(Name = "MaxSupportedProductVersionString")]
    public string MaxSupportedProductVersionString { get; set; }

    [DataMember(Name = "Edition")]
    public int Edition { get; set; }

    [DataMember(Name = "EditionString")]
    public string EditionString { get; set; }

    [DataMember(Name = "PrinterCount")]
    public int PrinterCount { get; set; }

    /// <summary>
    /// This is serialized only through RegionString under the JSON name "Region".
    /// </summary>
    public LicenseConstants.LicensedRegion RegionForResale { get; set; }

    public LicenseConstants.LanguageTier Language { get; set; }

    public DateTime LastActivationDate { get; set; }

    public DateTime FirstActivationDate { get; set; }

    public DateTime MaintenanceExpirationDate { get; set; }

    /// <summary>
    /// This is false while the date is still the MinValue sentinel, which is also what the setter
    /// stores for an empty or unparsable string.
    /// </summary>
    public bool HasMaintenanceExpirationDate { get { return (this.MaintenanceExpirationDate != PKCLicenseInfo.DefaultMaintenanceExpirationDateTimeValue); } }

    public DateTime ProvisionalExpirationDate { get; set; }

    public DateTime LicenseExpirationDate { get; set; }

    /// <summary>
    /// This is false while the date is still the MaxValue sentinel.
    /// </summary>
    public bool HasLicenseExpirationDate { get { return (this.LicenseExpirationDate != PKCLicenseInfo.DefaultExpirationDateTimeValue); } }

    public DateTime LastModifiedTime { get; set; }

    [DataMember(Name = "OEM", EmitDefaultValue = false)]
    public string OEM { get; set; }

    [DataMember(Name = "RefreshRequired")]
    public bool RefreshRequired { get; set; }

    /// <summary>
    /// With EmitDefaultValue false, a false value is left out of the output and reads back as
    /// false.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public bool IsRegistered { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public int LicenseType { get; set; }

    [DataMember(Name = "Region")]
    public string RegionString
    {
      get
      {
        // The getter writes the enum member name, or the number if the value matches no named
        // member.
        return ((Object)this.RegionForResale).ToString();
      }
      set
      {
        LicenseConstants.LicensedRegion enumValue;
        // Enum.TryParse is case-sensitive here and also accepts numeric strings; null or unknown
        // text falls to Unknown instead of throwing.
        if (Enum.TryParse<LicenseConstants.LicensedRegion>(value, out enumValue))
        {
          this.RegionForResale = enumValue;
        }
        else
        {
          this.RegionForResale = LicenseConstants.LicensedRegion.Unknown;
        }
      }
    }

    [DataMember(Name = "Language")]
    public string LanguageString
    {
      get
      {
        return ((Object)this.Language).ToString();
      }
      set
      {
        LicenseConstants.LanguageTier enumValue;
        if (Enum.TryParse<LicenseConstants.LanguageTier>(value, out enumValue))
        {
          this.Language = enumValue;
        }
        else
        {
          // Unparsable input falls back to International, which is also the Initialize default, so
          // bad data keeps the normal default here, unlike Region.
          this.Language = LicenseConstants.LanguageTier.International;
        }
      }
    }

    [DataMember(Name = "LastActivationDate")]
    public string LastActivationDateString
    {
      get
      {
        // A null default means the value is always written, even when it is MinValue.
        return ToDateTimeString(this.LastActivationDate, null, PKCLicenseInfo.DateTimeStringFormat);
      }
      set
      {
        // The current value is the fallback, so an empty or unparsable string leaves the date
        // unchanged; because the fallback is never null, .Value cannot throw.
        this.LastActivationDate = ParseDateTimeString(value, this.LastActivationDate,
                                                      PKCLicenseInfo.DateTimeStringFormat).Value;
      }
    }

    [DataMember(Name = "FirstActivationDate")]
    public string FirstActivationDateString
    {
      get
      {
        return ToDateTimeString(this.FirstActivationDate, null, PKCLicenseInfo.DateTimeStringFormat);
      }
      set
      {
        this.FirstActivationDate = ParseDateTimeString(value, this.FirstActivationDate,
                                                       PKCLicenseInfo.DateTimeStringFormat).Value;
      }
    }

    [DataMember(Name = "MaintenanceExpirationDate")]
    public string MaintenanceExpirationDateString
    {
      get
      {
        // When the date equals the MinValue sentinel the getter returns null, and the serializer
        // then writes a null member because EmitDefaultValue is not set.
        return PKCLicenseInfo.ToDateTimeString(this.MaintenanceExpirationDate,
                                               PKCLicenseInfo.DefaultMaintenanceExpirationDateTimeValue,
                                               PKCLicenseInfo.DateTimeStringFormat);
      }
      set
      {
        // The fallback is the sentinel instead of the current value, so an empty or bad string
        // clears the maintenance date.
        this.MaintenanceExpirationDate = ParseDateTimeString(value,
                                              PKCLicenseInfo.DefaultMaintenanceExpirationDateTimeValue,
                                              PKCLicenseInfo.DateTimeStringFormat).Value;
      }
    }

    [DataMember(Name = "ProvisionalExpirationDate", EmitDefaultValue = false)]
    public string ProvisionalExpirationDateString
    {
      get
      {
        // The MaxValue sentinel becomes null, and EmitDefaultValue false then drops the member
        // from the JSON.
        return ToDateTimeString(this.ProvisionalExpirationDate, PKCLicenseInfo.DefaultExpirationDateTimeValue, PKCLicenseInfo.DateTimeStringFormat);
      }
      set
      {
        this.ProvisionalExpirationDate = ParseDateTimeString(value,
                                                             PKCLicenseInfo.DefaultExpirationDateTimeValue,
                                                             PKCLicenseInfo.DateTimeStringFormat).Value;
      }
    }

    [DataMember(Name = "LicenseExpirationDate", EmitDefaultValue = false)]
    public string LicenseExpirationDateString
    {
      get
      {
        return ToDateTimeString(this.LicenseExpirationDate,
                                               PKCLicenseInfo.DefaultExpirationDateTimeValue,
                                               PKCLicenseInfo.DateTimeStringFormat);
      }
      set
      {
        // A missing or bad string resets the date to MaxValue, meaning the license does not
        // expire.
        this.LicenseExpirationDate = ParseDateTimeString(value, PKCLicenseInfo.DefaultExpirationDateTimeValue,
                                              PKCLicenseInfo.DateTimeStringFormat).Value;
      }
    }

    [DataMember(Name = "LastModifiedTime")]
    public string LastModifiedTimeString
    {
      get
      {
        return ToDateTimeString(this.LastModifiedTime, null, PKCLicenseInfo.DateTimeStringFormat);
      }
      set
      {
        // MinValue is the fallback, so a bad string clears the time instead of keeping the
        // previous one.
        this.LastModifiedTime = ParseDateTimeString(value, DateTime.MinValue,
                                                    PKCLicenseInfo.DateTimeStringFormat).Value;
      }
    }

    public bool IsPrinterBasedLicense
    {
      get
      {
        return this.PrinterCount > 0;
      }
    }

    public bool IsNodeLockedLicense
    {
      get
      {
        return this.Users > 0;
      }
    }

    public bool IsProvisionalLicense
    {
      get
      {
        // Any non-sentinel provisional expiration marks the license provisional, whether that date
        // is in the past or the future.
        return ProvisionalExpirationDate != DefaultExpirationDateTimeValue;
      }
    }

    public DateTime LatestLicenseRetrievedTime
    {
      get
      {
        // The later of the two times is returned; on a tie LastActivationDate is returned, and it
        // holds the same value.
        return (LastModifiedTime > LastActivationDate) ? LastModifiedTime : LastActivationDate;
      }
    }

    /// <summary>
    /// This has no DataMember, so it is not serialized, and Equals ignores it.
    /// </summary>
    public bool IsRegisteredHasValue { get; set; }

    #endregion

    #region Operators

    public override bool Equals(Object obj)
    {
      PKCLicenseInfo pkcLicenseInfo = obj as PKCLicenseInfo;

      if (pkcLicenseInfo == null)
      {
        return false;
      }

      // Every serialized field is compared except RefreshRequired. Strings use ordinal equality
      // and DateTimes compare ticks only, so two dates with different Kind but equal ticks still
      // match.
      return (this.AddOnModules == pkcLicenseInfo.AddOnModules)
        && (this.Backup == pkcLicenseInfo.Backup)
        && (this.Edition == pkcLicenseInfo.Edition)
        && (this.Language == pkcLicenseInfo.Language)
        && (this.Maintenance == pkcLicenseInfo.Maintenance)
        && (this.NotForResale == pkcLicenseInfo.NotForResale)
        && (this.PrinterCount == pkcLicenseInfo.PrinterCount)
        && (this.RegionForResale == pkcLicenseInfo.RegionForResale)
        && (this.SerialCode == pkcLicenseInfo.SerialCode)
        && (this.Upgrade == pkcLicenseInfo.Upgrade)
        && (this.Users == pkcLicenseInfo.Users)
        && (this.MaxSupportedProductVersion == pkcLicenseInfo.MaxSupportedProductVersion)
        && (this.LastActivationDate == pkcLicenseInfo.LastActivationDate)
        && (this.FirstActivationDate == pkcLicenseInfo.FirstActivationDate)
        && (this.BlsHardwareHash == pkcLicenseInfo.BlsHardwareHash)
        && (this.EditionString == pkcLicenseInfo.EditionString)
        && (this.MaintenanceExpirationDate == pkcLicenseInfo.MaintenanceExpirationDate)
        && (this.Pkc == pkcLicenseInfo.Pkc)
        && (this.MaxSupportedProductVersionString == pkcLicenseInfo.MaxSupportedProductVersionString)
        && (this.ProvisionalExpirationDate == pkcLicenseInfo.ProvisionalExpirationDate)
        && (this.LicenseExpirationDate == pkcLicenseInfo.LicenseExpirationDate)
        && (this.OEM == pkcLicenseInfo.OEM)
        && (this.LastModifiedTime == pkcLicenseInfo.LastModifiedTime)
        && (this.IsRegistered == pkcLicenseInfo.IsRegistered)
        && (this.LicenseType == pkcLicenseInfo.LicenseType);
    }

    public override int GetHashCode()
    {
      // Every field hashed here is also compared in Equals, so equal instances give equal hashes.
      // Null strings are hashed as empty to avoid a NullReferenceException.
      return LastActivationDate.GetHashCode() ^ MaintenanceExpirationDate.GetHashCode() ^ BlsHardwareHash.GetHashCode() ^ Edition.GetHashCode()
        ^ (Pkc ?? string.Empty).GetHashCode() ^ PrinterCount ^ SerialCode.GetHashCode()
        ^ ProvisionalExpirationDate.GetHashCode() ^ LicenseExpirationDate.GetHashCode()
        ^ (OEM ?? string.Empty).GetHashCode() ^ MaxSupportedProductVersion;
    }

    #endregion Operators

    #region DateTime Conversion Helpers

    public static string ToDateTimeString(DateTime dateTime, DateTime? defaultValue)
    {
      return ToDateTimeString(dateTime, defaultValue, null);
    }

    public static string ToDateTimeString(DateTime dateTime, DateTime? defaultValue, string dateTimeStringFormat)
    {
      // Returning null for the default value is how callers drop sentinel dates from the output.
      if (defaultValue != null && dateTime == defaultValue.Value)
      {
        return null;
      }

      if (String.IsNullOrEmpty(dateTimeStringFormat))
      {
        dateTimeStringFormat = PKCLicenseInfo.DateTimeStringFormat;
      }

      // The value is converted to UTC first, so the "u" format's Z suffix is correct. A DateTime
      // with Unspecified kind is treated as local time by ToUniversalTime.
      return dateTime.ToUniversalTime().ToString(dateTimeStringFormat, CultureInfo.InvariantCulture);
    }

    public static DateTime? ParseDateTimeString(string dateTimeString, DateTime? defaultValue)
    {
      return ParseDateTimeString(dateTimeString, defaultValue, null);
    }

    public static DateTime? ParseDateTimeString(string dateTimeString, DateTime? defaultValue, string dateTimeStringFormat)
    {
      // Null or empty input skips parsing and returns defaultValue directly.
      if (!String.IsNullOrEmpty(dateTimeString))
      {
        if (String.IsNullOrEmpty(dateTimeStringFormat))
        {
          dateTimeStringFormat = PKCLicenseInfo.DateTimeStringFormat;
        }

        // With AssumeUniversal, text without a zone is read as UTC, and AdjustToUniversal returns
        // a UTC-kind value. This mirrors ToDateTimeString, so a written date reads back unchanged.
        DateTimeStyles dateTimeStyles = DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite |
          DateTimeStyles.AllowInnerWhite | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;

        DateTime dateTime;

        if (DateTime.TryParseExact(dateTimeString, dateTimeStringFormat, CultureInfo.InvariantCulture,
          dateTimeStyles, out dateTime))
        {
          return dateTime;
        }
        else if (DateTime.TryParse(dateTimeString, CultureInfo.InvariantCulture, dateTimeStyles, out dateTime))
        {
          return dateTime;
        }
      }

      // Text that fails both parses ends up here, so callers get their fallback instead of an
      // exception.
      return defaultValue;
    }

    #endregion DateTime Conversion Helpers
  }
}
