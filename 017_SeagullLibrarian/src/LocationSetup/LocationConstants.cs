/*
 * Holds fixed string names for configurable locations and for applications, grouped in two nested
 * static classes, beside two enums that give a location's status and whether it is a folder or a
 * file. Because these are const, each string is copied into any compiled code that reads it, so
 * changing a value needs that code rebuilt.
 */
using System;

namespace Seagull.Librarian.LocationSetup
{
    public static class LocationConstants 
    {
        /// <summary>
        /// Values are display-style names, mostly spaced words, so code that matches them must use
        /// the exact string, including case and spacing.
        /// </summary>
        public static class Location
        {
            public const String BackgroundPictures = "Background Pictures";
            public const String BarTenderBatchFiles = "BarTender Batch Files";
            public const String CustomStocks = "Custom Stocks";
            public const String CustomPrintSystems = "Custom Print Systems";
            public const String DatabaseConnections = "Database Connections";
            public const String DataBuilderDatabases = "Data Builder Databases";
            public const String DataBuilderMappedDatabases = "Data Builder Mapped Databases";
            public const String Integrations = "Integrations";
            public const String LabelFormats = "Label Formats";
            public const String LicenseManagement = "License Management";
            public const String Pictures = "Pictures";
            /// <summary>
            /// The value carries a BarTender prefix that the constant's name lacks.
            /// </summary>
            public const String ProcessFiles = "BarTender Process Files";
            public const String RfidAntennaImages = "RFID Antenna Images";
            public const String SapIdocDefinitionSetup = "SAP IDoc Definition Setup";
            public const String ScriptLibraries = "Script Libraries";
            public const String TaskLists = "Task Lists";
            public const String ToolboxComponents = "Toolbox Components";
            public const String ScaleModelsSetup = "Scale Models Setup";
            public const String ScaleSetup = "Scale Setup";
            public const String MessageSetup = "Message Setup";
            /// <summary>
            /// Unlike most entries, this value has no spaces and differs from the constant's name,
            /// so it must be used exactly as written.
            /// </summary>
            public const String AdvancedPrinterSetup = "AdvancedPrinterAndDriverSetup";
            public const String VerifierSetup = "VerifierSetup";
            public const String XmlScripts = "XML Scripts";
        }
        /// <summary>
        /// Application names are kept in their own class, apart from location names.
        /// </summary>
        public static class Application
        {
            public const String Commander = "Commander";
            public const String DataBuilder = "Data Builder";
            public const String LicenseServer = "License Server";
            public const String ProcessBuilder = "Process Builder";
            public const String BarTender = "BarTender";
        }
    }
    /// <summary>
    /// No explicit values are given, so LocationExists is 0 and is what an unset field holds, not
    /// Unknown.
    /// </summary>
    public enum LocationStatus
    {
        LocationExists,
        LocationNotFound,
        LocationInaccessible,
        Unknown
    }
    /// <summary>
    /// Folder is 0, so an unset LocationType reads as Folder.
    /// </summary>
    public enum LocationType
    {
        Folder,
        File
    }
}
