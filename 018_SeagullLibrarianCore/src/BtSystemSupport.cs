/*
 * Loads the service configuration file from a fixed path under the common application data folder
 * and returns it with the database connection string in plain text. GetServiceConfig deserializes
 * the file into XmlDataService. When only an encrypted form of the connection string is present,
 * it decrypts that form with the Key and IV held here, then drops the encrypted part.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Seagull.Framework.Encryption;

namespace Seagull.Librarian.Core
{
   static class BtSystemSupport
   {
      #region Key and IV

      private static readonly byte[] Key = new byte[32];

      private static readonly byte[] IV = new byte[16];

      #endregion
      
      public static string ServiceConfigPath
      {
         get
         {
            // Built by plain string concatenation with a backslash-separated tail, so the result
            // is a Windows-style path.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Seagull\System\Service\Config.xml";
         }
      }

      public static XmlDataService GetServiceConfig()
      {
         // Stays null when the file does not exist, and null is then what the caller receives.
         XmlDataService retVal = null;
         XmlSerializer xsSetting = new XmlSerializer(typeof(XmlDataService));
        
         FileStream fileStream = null;
         try
         {
            string path = BtSystemSupport.ServiceConfigPath;
            
            if (System.IO.File.Exists(path))
            {
               fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
               XmlReaderSettings readerSettings = new XmlReaderSettings();
               // Prohibit makes the reader throw on any DTD, and a null XmlResolver stops it from
               // fetching external resources.
               readerSettings.DtdProcessing = DtdProcessing.Prohibit;
               readerSettings.XmlResolver = null;
               // By default XmlReader.Create does not close a stream it is given, so disposing the
               // reader leaves fileStream open for the finally block to close.
               using (XmlReader reader = XmlReader.Create(fileStream, readerSettings))
               {
                  retVal = xsSetting.Deserialize(reader) as XmlDataService;
               }

               if (retVal.Database != null && retVal.Database.ConnectionString != null)
               {
                  // Decrypts only when there is no plain Value and the whole EncryptedData,
                  // CipherData and CipherValue chain exists; the decrypted bytes are read as
                  // UTF-16 (Encoding.Unicode).
                  if (retVal.Database.ConnectionString.Value == null
                     && retVal.Database.ConnectionString.EncryptedData != null
                     && retVal.Database.ConnectionString.EncryptedData.CipherData != null
                     && retVal.Database.ConnectionString.EncryptedData.CipherData.CipherValue != null )
                  {
                     retVal.Database.ConnectionString.Value = Rijndael.Base64DecryptString(retVal.Database.ConnectionString.EncryptedData.CipherData.CipherValue, System.Text.Encoding.Unicode, Key, IV);
                  }
                  // Cleared even when Value was already set, so callers only ever see the plain
                  // connection string.
                  retVal.Database.ConnectionString.EncryptedData = null;
               }
            }
         }
         finally
         {
            if (fileStream != null)
            {
               fileStream.Close();
            }
         }

         return retVal;
      }
   }
}
