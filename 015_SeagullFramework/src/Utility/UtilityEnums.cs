namespace Seagull.Framework.Utility
{
    /// <summary>
    /// .NET Framework releases known to FrameworkVersionFinder.
    /// </summary>
    public enum FrameworkVersion
    {
        None,
        Version10,
        Version11,
        Version20,
        Version30,
        Version35,
        Version40,
        Version45
    }

    /// <summary>
    /// Comparison operator used by StringValueComparer.Compare.
    /// </summary>
    public enum ComparisonType
    {
        Equal,
        NotEqual,
        Less,
        LessEqual,
        Greater,
        GreaterEqual
    }

    /// <summary>
    /// Outcome of ShellUtility.EditDocument.
    /// </summary>
    public enum EditDocumentResult
    {
        Success,
        NoChange,
        Failure
    }

    /// <summary>
    /// Registry view flags (KEY_WOW64_64KEY / KEY_WOW64_32KEY) passed to RegOpenKeyEx.
    /// </summary>
    public enum RegistryOperation
    {
        WOW64_64Key = 0x0100,
        WOW64_32Key = 0x0200
    }
}
