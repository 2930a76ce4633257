namespace Seagull.Framework.Extensions
{
   using System;
   using System.ComponentModel;
   using System.Configuration;

   /// <summary>
   /// Typed reads of the application's appSettings.
   /// </summary>
   public static class AppConfigExtensions
   {
      /// <summary>
      /// Returns the appSettings value under key converted to T, or defaultValue when the key is
      /// absent or empty. A value that cannot be converted throws.
      /// </summary>
      public static T Get<T>(string key, T defaultValue)
      {
         string value = ConfigurationManager.AppSettings[key];
         if (string.IsNullOrWhiteSpace(value))
         {
            return defaultValue;
         }

         return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value.Trim());
      }
   }
}
