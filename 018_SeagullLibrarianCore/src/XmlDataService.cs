using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;

namespace Seagull.Librarian.Core
{
   /// <remarks/>
   [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
   [SerializableAttribute()]
   [XmlTypeAttribute(AnonymousType=true)]
   public enum DataServiceMaintenanceTasksTaskFrequencyType {
      
      /// <remarks/>
      Daily,
      
      /// <remarks/>
      Weekly,
      
      /// <remarks/>
      Monthly,
   }
   
   /// <remarks/>
   [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
   [SerializableAttribute()]
   [XmlTypeAttribute(AnonymousType=true)]
   public enum DataServiceMaintenanceTasksTaskActionCategory {
      
      /// <remarks/>
      BarTenderMessages,
      
      /// <remarks/>
      BarTenderLabelImages,
      
      /// <remarks/>
      BarTenderLabelData,
      
      /// <remarks/>
      BarTenderPrintJobs,
      
      /// <remarks/>
      BarTenderLabelFormatBlob,
      
      /// <remarks/>
      BarTenderLabelFormat,
      
      /// <remarks/>
      ApplicationMessages,
      
      /// <remarks/>
      PrintLinkEvents,
      
      /// <remarks/>
      All,
   }
   
   /// <remarks/>
   [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
   [SerializableAttribute()]
   [XmlTypeAttribute(AnonymousType=true)]
   public enum DataServiceMaintenanceTasksTaskActionType {
      
      /// <remarks/>
      Backup,
      
      /// <remarks/>
      Delete,
      
      /// <remarks/>
      BackupAndDelete,
   }

   /// <remarks/>
   [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
   [SerializableAttribute()]
   [XmlTypeAttribute(AnonymousType=true)]
   public enum MessageTypeLevel {
      
      /// <remarks/>
      Off,
      
      /// <remarks/>
      Error,
      
      /// <remarks/>
      Warning,
      
      /// <remarks/>
      Info,
      
      /// <remarks/>
      Verbose,
   }
   /// <summary>
   /// The service configuration file (Config.xml), root element DataService. Only the database
   /// connection string is read here: either plain in Value or encrypted in EncryptedData.
   /// </summary>
   [XmlRootAttribute("DataService")]
   public class XmlDataService {
      
      /// <remarks/>
      public XmlDataServiceDatabase Database { get; set; }
   }

   /// <remarks/>
   public class XmlDataServiceDatabase {
      
      /// <remarks/>
      public XmlDataServiceConnectionString ConnectionString { get; set; }
   }

   /// <remarks/>
   public class XmlDataServiceConnectionString {
      
      /// <remarks/>
      public XmlDataServiceEncryptedData EncryptedData { get; set; }

      /// <remarks/>
      [XmlTextAttribute()]
      public string Value { get; set; }
   }

   /// <remarks/>
   public class XmlDataServiceEncryptedData {
      
      /// <remarks/>
      public XmlDataServiceCipherData CipherData { get; set; }
   }

   /// <remarks/>
   public class XmlDataServiceCipherData {
      
      /// <remarks/>
      public string CipherValue { get; set; }
   }
}
