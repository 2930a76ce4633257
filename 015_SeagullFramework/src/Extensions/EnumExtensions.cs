namespace Seagull.Framework.Extensions
{
   using System;

   /// <summary>
   /// The enum extension methods class
   /// </summary>
   public static class EnumExtensions
   {
      /// <summary>
      /// Gets the user string of the value.
      /// </summary>
      /// <param name="value">The value.</param>
      /// <returns>The user string</returns>
      public static string ToUserString(this Enum value)
      {
         try
         {
            Type type = value.GetType();
            // Looks up the field named after the value; a value with no named field, such as a
            // combination of flags, gives null, and the exception this causes is swallowed so the
            // method falls back to ToString.
            var memInfo = type.GetField(value.ToString());
            var attributes = memInfo.GetCustomAttributes(typeof(UserStringAttribute), false) as UserStringAttribute[];
            // Only the first UserStringAttribute is used, and inherited attributes are not
            // considered.
            if (attributes.Length > 0)
            {
               return attributes[0].Value;
            }
         }
         catch
         {
            // ignored.
         }

         // With no attribute or on any failure, returns the plain enum name, so every value has a
         // display string.
         return value.ToString();
      }

      /// <summary>
      /// Parses the user string.
      /// </summary>
      /// <typeparam name="T">Type of enum.</typeparam>
      /// <param name="userString">The user string.</param>
      /// <param name="ignoreCase">The ignore case.</param>
      /// <returns>Enum value corresponding to the specified user string</returns>
      /// <exception cref="ArgumentException">Requested value '' was not found</exception>
      public static T ParseUserString<T>(this string userString, bool ignoreCase = true)
      {
         // Values are checked in the order returned by GetValues, so if two values have the same
         // user string, the first one wins. Comparing against ToUserString means the plain enum
         // name also matches for values without an attribute.
         foreach (var val in (T[])Enum.GetValues(typeof(T)))
         {
            var valEnum = val as Enum;
            // Compared with the current culture; case is ignored by default.
            if (string.Compare(valEnum.ToUserString(), userString, ignoreCase) == 0)
            {
               return val;
            }
         }

         throw new ArgumentException(string.Format("Requested value '{0}' was not found", userString));
      }

      /// <summary>
      /// Throws if not defined.
      /// </summary>
      /// <param name="value">The value.</param>
      /// <exception cref="ArgumentOutOfRangeException">Invalid enumeration variable: Out of range</exception>
      public static void ThrowIfNotDefined<T>(this T value) where T : struct
      {
         // A combination of flags that has no named member is reported as not defined, so it
         // throws.
         if (!Enum.IsDefined(typeof(T), value))
         {
            throw new ArgumentOutOfRangeException("Invalid enumeration variable: Out of range");
         }
      }
   }
}
