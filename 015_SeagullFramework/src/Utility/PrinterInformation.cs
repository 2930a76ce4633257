/*
 * Describes one printer by name, with driver, port and the other details fetched lazily into a
 * list that an enum indexes. The list comes from the constructor, or, on first access, from the
 * native PDF printer's model and port, a Wasatch printer lookup, or PrinterUtility. Static fields
 * cache the native PDF printer name and Wasatch driver name for all instances. Those names are
 * used to tell whether this printer is one of the two native printers.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Seagull.Printing.Wasatch;
using Seagull.Framework.Interop;

namespace Seagull.Framework.Utility
{
    public class PrinterInformation
    {
        /// <summary>
        /// Member order gives the index into _properties, e.g. Port reads element 1, and Count is
        /// the number of members before it.
        /// </summary>
        private enum Properties
        {
            DriverName,
            Port,
            Location,
            Comment,
            ShareName,
            ServerName,
            Count
        }

        public const int PropertiesCount = (int)PrinterInformation.Properties.Count;

        /// <summary>
        /// Shared by all instances; the PrinterName setter can overwrite the PDF printer name.
        /// </summary>
        private static string _nativePDFPrinter = null;
        private static string _nativeWasatchPrinterDriver = null;

        private string _printerName;
        /// <summary>
        /// Stays null until supplied by a constructor or filled by InitializeProperties on first
        /// use.
        /// </summary>
        private List<string> _properties = null;

        public PrinterInformation(string printerName)
        {
            _printerName = printerName;
        }

        public PrinterInformation(string printerName, List<string> properties)
            : this(printerName)
        {
            _properties = properties;
        }

        /// <summary>
        /// Only driver and port are stored, so Location, Comment, ShareName and ServerName return
        /// empty strings.
        /// </summary>
        public PrinterInformation(WasatchPrinter printer)
            : this(printer.Name)
        {
            _properties = new List<string>() { printer.Driver, printer.Port };
        }

        public string PrinterName
        {
            get => _printerName;
            // For BarTender Native PDF printer, it supports changing printer name via com automation
            // If PrinterInformation instance is a cached object from C_BtApi, it would be broken if this method is not supported here
            set
            {
                // Renaming the native PDF printer also updates the shared cached name, so later
                // name checks on any instance match the new name.
                if (IsBartenderNativePDFPrinter && !IsBartenderNativeWasatchPrinter)
                {
                    _nativePDFPrinter = value;
                }
                _printerName = value;
            }
        }

        public string DriverName => this[Properties.DriverName];

        public string Port => this[Properties.Port];

        public string Location => this[Properties.Location];

        public string Comment => this[Properties.Comment];

        public string ShareName => this[Properties.ShareName];

        public string ServerName => this[Properties.ServerName];

        public bool IsBartenderNativePDFPrinter
        {
            get
            {
                // With details present the driver is compared with the PDF printer's model;
                // otherwise only the display name is compared, which avoids a printer lookup.
                if (_properties != null && _properties.Count > 0)
                    return DriverName.Equals(GetNativePDFPrinterModelName());
                return PrinterName.Equals(GetNativePDFPrinterName());
            }
        }

        public bool IsBartenderNativeWasatchPrinter
        {
            get
            {
                // An empty but non-null list still reaches DriverName, which fills the list first.
                if (_properties != null)
                    return DriverName.Equals(GetNativeWasatchPrinterDriverName());
                return PrinterUtility.IsNativeWasatchPrinter(PrinterName);
            }
        }

        /// <summary>
        /// Gets the display name of the Bartender Native PDF printer.
        /// </summary>
        public static string GetNativePDFPrinterName(bool bForceGetFromResourceManager = false)
        {
            // The first call caches the resource name; with bForceGetFromResourceManager true the
            // resource name is returned even when the cache has been renamed.
            if (string.IsNullOrEmpty(_nativePDFPrinter))
            {
                _nativePDFPrinter = Seagull.Framework.Properties.Resources.NativePDF_PrinterName;
            }
            return bForceGetFromResourceManager == true ? Seagull.Framework.Properties.Resources.NativePDF_PrinterName : _nativePDFPrinter;
        }

        /// <summary>
        /// Gets the driver name of the Bartender Native Wasatch printer.
        /// </summary>
        public static string GetNativeWasatchPrinterDriverName(bool bForceGetFromResourceManager = false)
        {
            if (string.IsNullOrEmpty(_nativeWasatchPrinterDriver))
            {
                _nativeWasatchPrinterDriver = WasatchPrinters.WasatchDriverName;
            }
            return _nativeWasatchPrinterDriver;
        }

        /// <summary>
        /// Gets the model name of the Bartender Native PDF printer.
        /// </summary>
        public static string GetNativePDFPrinterModelName()
        {
            // Forces the resource name so that the model lookup still works after the printer has
            // been renamed.
            var printerName = GetNativePDFPrinterName(true);
            return PrinterUtility.GetPrinterModel(printerName);
        }

        /// <summary>
        /// Gets the port name of the Bartender Native PDF printer.
        /// </summary>
        public static string GetNativePDFPrinterPortName()
        {
            var printerName = GetNativePDFPrinterName(true);
            return PrinterUtility.GetPrinterPort(printerName);
        }

        /// <summary>
        /// Fills details only when none are present, trying the native PDF printer, then a Wasatch
        /// printer found by name, then PrinterUtility.GetPrinterDetails.
        /// </summary>
        private void InitializeProperties()
        {
            if (_properties == null || _properties.Count == 0)
            {
                if (IsBartenderNativePDFPrinter)
                {
                    _properties = new List<string>() { GetNativePDFPrinterModelName(), GetNativePDFPrinterPortName() };
                }
                else 
                {
                    WasatchPrinter printer = WasatchPrinters.FindWasatchPrinter(PrinterName, null, false);
                    if (printer != null)
                    {
                        _properties = new List<string>() { printer.Driver, printer.Port };
                    }
                    else
                    {
                        _properties = Seagull.Framework.Interop.PrinterUtility.GetPrinterDetails(PrinterName);
                    }
                }
            }
        }

        private string this[Properties property]
        {
            get
            {
                InitializeProperties();

                int index = (int)property;
                // An index past the list's end returns empty, e.g. Location (index 2) for a
                // two-entry Wasatch list.
                if (index >= _properties.Count)
                    return string.Empty;

                return _properties[index];
            }
        }
    }
}
