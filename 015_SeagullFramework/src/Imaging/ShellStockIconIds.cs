using System;

namespace Seagull.Framework.Imaging
{
    /// <summary>
    /// SHSTOCKICONID values passed to SHGetStockIconInfo.
    /// </summary>
    public enum ShellStockIconIds : uint
    {
        Shield = 77
    }

    /// <summary>
    /// SHGSI flags passed to SHGetStockIconInfo.
    /// </summary>
    [Flags]
    public enum ShellStockIconOptions : uint
    {
        LargeIcon = 0x000000000,
        SmallIcon = 0x000000001,
        Icon = 0x000000100
    }
}
