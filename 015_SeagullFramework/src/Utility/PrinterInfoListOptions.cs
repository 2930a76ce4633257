/*
 * Flag sets that choose which fields a printer list carries, which printers it admits and which
 * sources feed it, and whether results are deduplicated or sorted.
 */
using System;


namespace Seagull.Framework.Utility
{
    [Flags()]
    public enum PrinterInfoListContentFilter
    {
        IncludePrinterName = 0x01,
        IncludeDeviceName  = 0x02,
        IncludePortName    = 0x04,
        IncludeServerName  = 0x08,
        IncludeShareName   = 0x10,
        IncludeLocation    = 0x20,
        IncludeComment     = 0x40,
        /// <summary>
        /// Same value as IncludePrinterName (0x01), so the two are indistinguishable at run time.
        /// </summary>
        PrinterNameOnly    = 0x01,
        /// <summary>
        /// 0x7f sets all seven Include bits, from 0x01 through 0x40.
        /// </summary>
        ExtendedPrinterInformation =  0x7f
    }

    [Flags()]
    public enum PrinterInfoListPrinterFilter
    {
        IncludeLocalPrinters        = 0x0001,
        IncludeNetworkPrinters      = 0x0002,
        ExcludePreventUsagePrinters = 0x0400,
        NormalList = IncludeLocalPrinters | IncludeNetworkPrinters
    }

    [Flags()]
    public enum PrinterInfoListSources
    {
        ClrPrinters              = 0x0001,
        Win32Printers            = 0x0002,
        BartenderPrinters        = 0x0004,
        PurgeDuplicates          = 0x4000,
        SortPrinters             = 0x8000,
        WindowsPrinters          = Win32Printers,
        /// <summary>
        /// 0x0004 | 0x8000 = 0x8004; AllPrinters adds 0x0002 for 0x8006, which leaves out
        /// ClrPrinters and PurgeDuplicates.
        /// </summary>
        BartenderNativePrinters  = BartenderPrinters | SortPrinters,
        AllPrinters              = BartenderNativePrinters | Win32Printers
    }
}
