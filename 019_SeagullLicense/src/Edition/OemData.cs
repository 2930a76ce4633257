/*
 * Reads OEM branding and printer code template settings from an XML file, but only when the
 * license info reports an OEM edition. Instance builds the single object on first use and runs
 * Initialize. If the edition is OEM, it then sets the level of the printer code templates feature
 * and the data entry forms feature when they are not already licensed. Initialize resets the
 * edition and application name, then reads the name, the logos and the template entries. Its
 * finally block either clears the template list or stores the lowest template edition found.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

using System.Reflection;
using Microsoft.Win32;
using Seagull.Framework.Extensions;

using BtLicense;
using Seagull.License.Properties;
using Seagull.Wpf;
using Seagull.Framework;


namespace Seagull.License.Edition
{
    /// <summary>
    /// One template entry from the XML; IsHidden is false when there is no Hidden attribute, and
    /// Edition keeps its default value when there is no Edition attribute.
    /// </summary>
    public struct PCTInfomation
    {
        public string Name { get; set; }
        public BtEditionLevel Edition { get; set; }

        public bool IsHidden { get; set; }
    }

    public sealed class OemData
    {
        /// <summary>
        /// Created on the first read of Instance and kept for every later read.
        /// </summary>
        private static OemData _instance;

        /// <summary>
        /// An empty value makes FileFolder fall back to its computed default.
        /// </summary>
        private string _oemFileFolder = string.Empty;
        private string _fileName = string.Empty;

        public string Name { get; private set; }
        public string AboutLogoPath { get; private set; }
        public string SplashLogoPath { get; private set; }
        public BtEditionLevel PCTLicensedEdition { get; private set; }
        public List<PCTInfomation> PCTInformationList { get; private set; }
        public bool IsValid { get { return BarTenderLicenseInfo.IsOEMEdition; } }

        public string ApplicationName { get; private set; }

        private OemData()
        {
            PCTInformationList = new List<PCTInfomation>();
        }

        /// <summary>
        /// When nothing has been set, returns an OEM subfolder next to the executing assembly, e.g.
        /// an assembly at C:\App\lib.dll gives C:\App\OEM; setting null or empty restores that
        /// default on the next read.
        /// </summary>
        public string FileFolder
        {
            get
            {
                string fileName = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;

                if (string.IsNullOrEmpty(_oemFileFolder))
                {
                    _oemFileFolder = Path.Combine(Path.GetDirectoryName(fileName), @"OEM");
                }
                return _oemFileFolder;
            }

            set
            {
                _oemFileFolder = value;
            }
        }

        /// <summary>
        /// Always OEM.xml inside FileFolder, so changing FileFolder moves the file read by the next
        /// Initialize.
        /// </summary>
        private string FileName
        {
            get
            {
                return Path.Combine(FileFolder, "OEM.xml");
            }
        }

        public static OemData Instance
        {
            get
            {
                if ( _instance == null)
                {
                    _instance = new OemData();
                    // Initialize runs before IsValid is checked, so the object is fully read
                    // before any feature levels are changed.
                    _instance.Initialize();

                    if (_instance.IsValid)
                    {
                        // Feature levels are only overwritten for features that are not already
                        // licensed.
                        if (!Licensing.IsFeatureLicensed(FeatureId.PrinterCodeTemplates))
                        {
                            FeatureInfo feature;
                            if (Licensing.LookupFeature(FeatureId.PrinterCodeTemplates, out feature))
                            {
                                // PCTLicensedEdition is the lowest edition named by any template,
                                // or EnterpriseEdition when no template names an edition.
                                feature.Level = (int)_instance.PCTLicensedEdition;
                            }
                        }

                        if ( !Licensing.IsFeatureLicensed(FeatureId.DataEntryForms))
                        {
                            FeatureInfo feature;
                            if (Licensing.LookupFeature(FeatureId.DataEntryForms, out feature))
                            {
                                // Data entry forms get the current edition level.
                                feature.Level = (int)BarTenderLicenseInfo.EditionLevel;
                            }
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Does not clear PCTInformationList before filling it, so a second call adds the entries
        /// again unless the printer code templates feature is licensed.
        /// </summary>
        public void Initialize()
        {
            PCTLicensedEdition = BtEditionLevel.UnknownEdition ;
            ApplicationName = Framework.AppManager.ApplicationName.CurrentApplicationFriendlyName;

            // Returning here skips the try block and its finally, so a non-OEM install keeps
            // UnknownEdition and an empty template list.
            if (!IsValid)
            {
                return;
            }

            // Starts at EnterpriseEdition and can only go lower, by comparing the numeric values
            // of the enum members.
            BtEditionLevel minEdition = BtEditionLevel.EnterpriseEdition;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities in the file are not fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(FileName);

                XmlNode node = xmlDoc.SelectSingleNode("/OEM");
                if ((node != null) && node.HasAttribute("Name"))
                {
                    Name = node.GetAttributeValue<string>("Name", "en-US");
                    // The application name is only replaced with the resource-formatted name when
                    // the root element has a Name attribute.
                    ApplicationName = string.Format(Resources.OEMAppName, Framework.AppManager.ApplicationName.CurrentApplicationFriendlyName, Name);
                }

                node = xmlDoc.SelectSingleNode("/OEM/About");
                if ((node != null) && node.HasAttribute("Logo") &&
                    !string.IsNullOrEmpty(FileFolder))
                {
                    // Logo paths are taken as relative to FileFolder.
                    AboutLogoPath = Path.Combine(FileFolder, node.GetAttributeValue<string>("Logo", "en-US"));
                }

                node = xmlDoc.SelectSingleNode("/OEM/Splash");
                if ((node != null) && node.HasAttribute("Logo") &&
                    !string.IsNullOrEmpty(FileFolder))
                {
                    SplashLogoPath = Path.Combine(FileFolder, node.GetAttributeValue<string>("Logo", "en-US"));
                }

                XmlNodeList nodes = xmlDoc.SelectNodes("/OEM/PrinterCodeTemplates/PrinterCodeTemplate");

                foreach (XmlNode pctNode in nodes)
                {
                    // Template entries without a Name attribute are skipped.
                    if (pctNode.HasAttribute("Name"))
                    {
                        PCTInfomation pctInfo = new PCTInfomation();
                        pctInfo.Name = pctNode.GetAttributeValue<string>("Name", "en-US");
                        pctInfo.IsHidden = pctNode.HasAttribute("Hidden") ? pctNode.GetAttributeValue<bool>("Hidden", "en-US") : false;

                        if (pctNode.HasAttribute("Edition"))
                        {
                            // An Edition value of "X" becomes "XEdition" and is parsed ignoring
                            // case.
                            string edition = string.Format("{0}Edition", pctNode.GetAttributeValue<string>("Edition", "en-US"));

                            try
                            {
                                pctInfo.Edition = (BtEditionLevel)Enum.Parse(typeof(BtEditionLevel), edition, true);
                            }
                            catch 
                            {
                                // Names that do not parse map to EnterpriseEdition, which cannot
                                // lower minEdition.
                                pctInfo.Edition = BtEditionLevel.EnterpriseEdition;
                            }

                            if (pctInfo.Edition < minEdition)
                            {
                                minEdition = pctInfo.Edition;
                            }
                        }

                        PCTInformationList.Add(pctInfo);
                    }
                }
            }
            catch
            {

            }
            finally
            {
                // Runs even when loading or reading the file throws. If the feature is licensed,
                // the list is emptied and PCTLicensedEdition stays UnknownEdition.
                if (Licensing.IsFeatureLicensed(FeatureId.PrinterCodeTemplates))
                {
                    PCTInformationList.Clear();
                }
                else
                {
                    PCTLicensedEdition = minEdition;
                }
            }
        }
    }
}
