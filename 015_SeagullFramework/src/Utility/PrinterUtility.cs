using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Management;
using Seagull.Framework.Interop;
using Seagull.Printing.Wasatch;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Filled by position from a six-flag list; see PrinterSupportsPerformance.
    /// </summary>
    public class PerformancePrinterSupport
    {
        public bool m_prnSupportsStaticGraphic;
        public bool m_prnSupportsStaticLabel;
        public bool m_prnSupportsSerialization;
        public bool m_prnSupportsLabelFormat;
        public bool m_prnSupportsGraphicCache;
        public bool m_prnSupportsFormatCache;
    }

    public class MediaHandlingActionPrinterSupports
    {
        public bool m_bPrnSupportsCut;
        public bool m_bPrnSupportsPartialCut;
        public bool m_bPrnSupportsPause;
        public bool m_bPrnSupportsCutAndPause;
        public bool m_bPrnSupportsPartialCutAndPause;
        public bool m_bPrnSupportsLabelTakenSensor;
    }
    /// <summary>
    /// Provides supporting methods to find available printers and the current default printer.
    /// </summary>
    public static class PrinterUtility
    {
        public static List<Point> GetResolutionsFromDC(string printerName, PrinterSettings.PrinterResolutionCollection resolutions)
        {
            return Framework.Interop.PrinterUtility.GetResolutionsFromDC(printerName, resolutions);
        }

        /// <summary>
        /// Returns true if the printer uses one of our own drivers
        /// </summary>
        /// <param name="printerName">printer name</param>
        public static bool IsSeagullDriver(string printerName)
        {
            return !String.IsNullOrWhiteSpace(printerName) && Framework.Interop.PrinterUtility.IsSeagullDriver(printerName);
        }

        /// <summary>
        /// Returns the name of the BarTender Native PDF Printer on the system (if it exists).
        /// </summary>
        public static string GetNativePDFPrinterName()
        {
            return PrinterInformation.GetNativePDFPrinterName(false);
        }

        /// <summary>
        /// Returns the BarTender Native PDF Printer Model on the system (if it exists).
        /// </summary>
        public static string GetNativePDFModelName()
        {
            return PrinterInformation.GetNativePDFPrinterModelName();
        }

        /// <summary>
        /// Returns the name of the BarTender Native Wasatch Printer Driver (if it exists).
        /// </summary>
        public static string GetNativeWasatchPrinterDriverName()
        {
            return PrinterInformation.GetNativeWasatchPrinterDriverName(false);
        }


        /// <summary>
        /// Returns all of the 'Performance' information for a particular printer.
        /// </summary>
        /// <param name="printerName">the printer to request perf info for</param>
        public static PerformancePrinterSupport PrinterSupportsPerformance(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return null;
            }

            var response = Framework.Interop.PrinterUtility.PrinterSupportsPerformance(printerName);
            // Exactly six flags are required, mapped in order to the fields. Any other count, a
            // null response or a blank name gives null.
            if (response != null && response.Count == 6)
            {
                return new PerformancePrinterSupport()
                {
                    m_prnSupportsStaticGraphic = response[0],
                    m_prnSupportsStaticLabel = response[1],
                    m_prnSupportsSerialization = response[2],
                    m_prnSupportsLabelFormat = response[3],
                    m_prnSupportsGraphicCache = response[4],
                    m_prnSupportsFormatCache = response[5]
                };
            }

            return null;
        }

        /// <summary>
        /// Returns the media handling actions supported by the printer
        /// </summary>
        /// <param name="printerName">printer name</param>
        public static MediaHandlingActionPrinterSupports PrinterSupportsMediaHandlingAction(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return null;
            }

            var respone = Framework.Interop.PrinterUtility.PrinterSupportsMediaHandlingAction(printerName);
            // Same rule: six flags in field order, otherwise null.
            if (respone != null && respone.Count == 6)
            {
                return new MediaHandlingActionPrinterSupports()
                {
                    m_bPrnSupportsCut = respone[0],
                    m_bPrnSupportsPartialCut = respone[1],
                    m_bPrnSupportsPause = respone[2],
                    m_bPrnSupportsCutAndPause = respone[3],
                    m_bPrnSupportsPartialCutAndPause = respone[4],
                    m_bPrnSupportsLabelTakenSensor = respone[5]
                };
            }

            return null;
        }

        /// <summary>
        /// Returns the PrintTechnology for the printer
        /// </summary>
        /// <param name="printerName">printer name</param>
        public static UTPrintTechnology GetPrintTechnology(string printerName)
        {
            // Raw value cast without a range check; an unknown value passes through as an
            // undefined enum member.
            return (UTPrintTechnology) Framework.Interop.PrinterUtility.GetPrintTechnology(printerName);
        }

        /// <summary>
        /// Returns the driver flags for the printer
        /// </summary>
        /// <param name="printerName">printer name</param>
        public static UTDriverFlags GetDriverFlags(string printerName)
        {
            return (UTDriverFlags)Framework.Interop.PrinterUtility.GetDriverFlags(printerName);
        }

        /// <summary>
        /// Returns the media type for the printer
        /// </summary>
        /// <param name="printerName">printer name</param>
        public static UTMediaType GetPrinterMediaType(string printerName)
        {
            return (UTMediaType)Framework.Interop.PrinterUtility.GetPrinterMediaType(printerName);
        }

        /// <summary>
        /// Returns the windows default printer.
        /// </summary>
        /// <returns>Name of the default printer.</returns>
        public static string GetWindowsDefaultPrinterName()
        {
            return Framework.Interop.PrinterUtility.GetWindowsDefaultPrinterName();
        }

        /// <summary>
        /// Returns the printer port given the printer name.
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        public static string GetPrinterPort(string printerName)
        {
            // Null or empty names skip the query; whitespace-only names still reach it.
            if (String.IsNullOrEmpty(printerName))
            {
                return String.Empty;
            }
            return GetPropertyFromWin32Printer("PortName", printerName);
        }

        /// <summary>
        /// Returns the printer model given the printer name.
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        public static string GetPrinterModel(string printerName)
        {
            if (String.IsNullOrEmpty(printerName))
            {
                return String.Empty;
            }
            return GetPropertyFromWin32Printer("DriverName", printerName);
        }

        /// <summary>
        /// Returns the name of the paper size that matches the given
        /// PaperKind ID.
        /// </summary>
        /// <param name="paperID">Unique ID of paper to find.</param>
        public static string GetPaperNameForDMPaperID(int paperID)
        {
            // Only IDs 1–255 are looked up; anything else returns empty.
            if (paperID <= 0 || paperID >= 256)
            {
                return string.Empty;
            }
            return GetPaperNameForPaperKind((PaperKind)paperID);
        }

        public static string GetPaperNameForPaperKind(PaperKind paperKind)
        {
            // The resource key is "PaperSize_" plus the enum name, for example PaperKind.A4 gives
            // "PaperSize_A4". An ID with no named member formats as its number. ResourceManager
            // returns null when the key is missing.
            return Properties.Resources.ResourceManager.GetString(
                String.Format("{0}_{1}", "PaperSize", paperKind)
                );
        }

        public static PrinterInformation GetPrinterInformation(string printerName, string printerDriver = null, string printerPort = null)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return null;
            }

            // True only when a driver is given and equals the native driver name exactly, using a
            // case-sensitive ordinal compare.
            var bartenderDriver = !string.IsNullOrWhiteSpace(printerDriver) && GetNativeWasatchPrinterDriverName().Equals(printerDriver);

            if (WasatchController.IsAppInstalled)
            {
                if (bartenderDriver || String.IsNullOrWhiteSpace(printerDriver))
                {
                    WasatchPrinter wasatchPrinter;
                    // The driver is checked during the search only when the caller named the
                    // native driver.
                    var checkForDriver = bartenderDriver;
                    wasatchPrinter = WasatchPrinters.FindWasatchPrinter(printerName, printerPort, checkForDriver);
                    if (wasatchPrinter != null)
                    {
                        //  If we did not check the driver and the found printer is not the one we asked for, treat it as a plain printer
                        if (!bartenderDriver && !wasatchPrinter.Name.Equals(printerName) && !printerName.Contains("["))
                        {
                            return new PrinterInformation(printerName);
                        }
                        return new PrinterInformation(wasatchPrinter);
                    }
                    // If the native driver was requested but not found while other native printers
                    // exist, the result is null. With none enumerated, it falls back to plain
                    // info.
                    if (bartenderDriver && WasatchPrinters.Count > 0)
                    {
                        return null;
                    }
                    return new PrinterInformation(printerName);
                }
            }

            // The native driver was requested but the application is not installed.
            if (bartenderDriver)
            {
                return null;
            }

            return new PrinterInformation(printerName);
        }

        public static List<PrinterInformation> GetPrinterInfoList(PrinterInfoListSources listSource = PrinterInfoListSources.Win32Printers, PrinterInfoListContentFilter informationToCollect = PrinterInfoListContentFilter.IncludePrinterName, PrinterInfoListPrinterFilter printersToInclude = PrinterInfoListPrinterFilter.NormalList)
        {
            // Extra details are collected whenever the filter is anything other than the name-only
            // value.
            bool getInfo = (informationToCollect != PrinterInfoListContentFilter.IncludePrinterName);

            var returnList = new List<PrinterInformation>();

            // Sources are combined without removing duplicates, so one printer can appear once per
            // enabled source.
            if (listSource.HasFlag(PrinterInfoListSources.Win32Printers))
            {
                var win32List = new Dictionary<string, List<string>>();
                win32List = Framework.Interop.PrinterUtility.GetPrinterInfoList(getInfo,
                    printersToInclude.HasFlag(PrinterInfoListPrinterFilter.IncludeLocalPrinters),
                    printersToInclude.HasFlag(PrinterInfoListPrinterFilter.IncludeNetworkPrinters));

                foreach (var printer in win32List)
                {
                    // Detail values are passed only when details were collected.
                    var newInfo = new PrinterInformation(printer.Key, (getInfo ? printer.Value : null));
                    returnList.Add(newInfo);
                }
            }

            if (listSource.HasFlag(PrinterInfoListSources.ClrPrinters))
            {
                var printerNames = PrinterSettings.InstalledPrinters;

                foreach (String name in printerNames)
                {
                    var newInfo = GetPrinterInformation(name);
                    returnList.Add(newInfo);
                }
            }

            if (listSource.HasFlag(PrinterInfoListSources.BartenderPrinters))
            {
                var nativePdfInfo = GetPrinterInformation(GetNativePDFPrinterName());
                returnList.Add(nativePdfInfo);

                foreach (var printer in WasatchPrinters.EnumeratedPrinters)
                {
                    returnList.Add(new PrinterInformation(printer));
                }
            }

            if (listSource.HasFlag(PrinterInfoListSources.SortPrinters))
            {
                // Sorting runs once, after all sources are merged.
                returnList.Sort(new PrinterInformationComparer());
            }

            return returnList;


        }

        public static bool IsBartenderNativePrinter(string printerName)
        {
            return IsNativePDFPrinter(printerName) || IsNativeWasatchPrinter(printerName);
        }

        public static bool IsNativeWasatchPrinter(string printerName)
        {
            return WasatchPrinters.IsKnownWasatchPrinter(printerName);
        }

        public static bool IsNativePDFPrinter(string printerName)
        {
            // Exact, case-sensitive match against the native PDF printer name.
            return GetNativePDFPrinterName().Equals(printerName);
        }

        public static string GetBartenderNativePrinterStatus(string printerName, out bool isError, out bool isOffline, out bool isPaused)
        {
            isError = false;
            isOffline = false;
            isPaused = false;

            if (!IsNativePDFPrinter(printerName))
            {
                // The native PDF printer always reports Ready. Any other printer is offline, and
                // also in error, when the application is offline or the printer is unknown. It is
                // paused only when online and the application is not ready.
                isOffline = (WasatchController.IsAppOnline ? !IsNativeWasatchPrinter(printerName) : true);
                isError = isOffline;
                isPaused = (isOffline ? false : !WasatchController.IsAppReady);
            }

            // Offline takes precedence over paused.
            if (isOffline)
            {
                return Properties.Resources.PrinterStatus_Offline;
            }

            if (isPaused)
            {
                return Properties.Resources.PrinterStatus_Paused;
            }

            return Properties.Resources.PrinterStatus_Ready;
        }

        public static int GetNativeWasatchPrinterOptimizedBatchSize(string printerName, int pageWidth, int pageHeight)
        {
            var batchSize = 0;

            var wasatchPrinter = WasatchPrinters.FindWasatchPrinter(printerName);
            if (wasatchPrinter != null)
            {
                // Page sizes arrive in thousandths of an inch, for example 4000 gives 4 inches.
                // Decimal division keeps the fraction.
                var pageWidthInInches =  pageWidth / 1000m;
                var pageHeightInInches = pageHeight / 1000m;
                batchSize = wasatchPrinter.GetOptimizedBatchSize(pageWidthInInches, pageHeightInInches);
            }

            return batchSize;
        }
        public static bool GetNativeWasatchPrinterPageDimensions(string printerName, out int paperMaxWidth, out int paperMaxHeight, out int marginLeft, out int marginTop, out int marginRight,
            out int marginBottom)
        {
            var wasatchPrinter = WasatchPrinters.FindWasatchPrinter(printerName);

            // Printer sizes in inches are converted to thousandths and truncated, for example
            // 0.1255 gives 125.
            if (wasatchPrinter != null)
            {
                paperMaxHeight = (int)(wasatchPrinter.MaxPaperHeight * 1000m);
                paperMaxWidth = (int)(wasatchPrinter.MaxPaperWidth * 1000m);
                marginLeft = (int)(wasatchPrinter.MarginLeft * 1000m);
                marginTop = (int)(wasatchPrinter.MarginTop * 1000m);
                marginRight = (int)(wasatchPrinter.MarginRight * 1000m);
                marginBottom = (int)(wasatchPrinter.MarginBottom * 1000m);
            }
            else
            {
                // Out parameters must be assigned; all are zero when the printer is not found.
                paperMaxHeight = paperMaxWidth = marginLeft = marginTop = marginRight = marginBottom = 0;
            }

            return (wasatchPrinter != null);
        }

        public static bool SubmitNativeWasatchPrintJob(string printerName, string pdfFileName, int copiesCount, int pageNumber = 0, int pdfPageWidth = 0, int pdfPageHeight = 0)
        {
            var wasatchPrinter = WasatchPrinters.FindWasatchPrinter(printerName);

            if (wasatchPrinter == null)
            {
                return false;
            }

            // The job is flagged to delete the PDF, so the file passed in should not be needed
            // afterwards.
            var wasatchJob = new WasatchJob {ImageFileName = pdfFileName, DeleteImageFile = true, Copies = copiesCount};

            // Page 0, the default, submits the file with only the copy count. A positive page
            // turns on preview and lays the copies out in a grid.
            if (pageNumber > 0)
            {
                wasatchJob.PageNumber = pageNumber;
                wasatchJob.ShowPreview = true;

                if (pdfPageHeight > 0)
                {
                    // Copies are stacked as rows of one column.
                    wasatchJob.RowCount = copiesCount;
                    // The step is the page height in inches plus a quarter inch, for example 3000
                    // gives 3.25.
                    wasatchJob.VerticalStep = pdfPageHeight / 1000.0 + 0.25; // Need margin around page
                }

                if (pdfPageWidth > 0)
                {
                    wasatchJob.ColumnsCount = 1;
                    wasatchJob.HorizontalStep = pdfPageWidth / 1000.0 + 0.25;
                }
            }

            return WasatchController.SubmitPrinterJob(wasatchPrinter, wasatchJob);
        }

        /// <summary>
        /// Queries the Win32_Printer table using WMI, and returns the value of the specified field name on the entry that matches the specified printer name.  
        /// If there is no match or if the property does not exist, will return String.Empty.
        /// </summary>
        /// <param name="propertyName">PropertyName from the Win32_Printer table.</param>
        /// <param name="printerName"></param>
        private static string GetPropertyFromWin32Printer(string propertyName, string printerName)
        {

            //dont bother to do a search for these printers
            if (IsBartenderNativePrinter(printerName))
            {
                // Native PDF properties come from resources keyed "NativePDF_" plus the property
                // name. Native Wasatch printers skip the query and return empty.
                if (PrinterUtility.IsNativePDFPrinter(printerName))
                {
                    return Framework.Properties.Resources.ResourceManager.GetString(String.Format("{0}_{1}", "NativePDF", propertyName));
                }
            }
            else
            {
                //publish the query.  We only want to return results that are actual printers.
                string escapedPrinterName = printerName.Replace("\\", "\\\\").Replace("'", "\\'");
                // LIKE with a leading % matches any printer whose name ends with the given text;
                // only the first result is returned.
                string query = string.Format("SELECT {0} from Win32_Printer WHERE Name LIKE '%{1}'", propertyName,
                    escapedPrinterName);
                var moSearcher = new ManagementObjectSearcher(query);

                foreach (ManagementObject queryObj in moSearcher.Get())
                {
                    //select the FIRST match and break.  This is our result.
                    string returnString = (string) queryObj.GetPropertyValue(propertyName);
                    return returnString;
                }
            }

            //didnt find anything.
            return String.Empty;
        }
    }
}
