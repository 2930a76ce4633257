/*
 * Converts an arbitrary object to type T under a given culture. Null, empty strings, Guid targets
 * and string targets are handled first, before falling back to Convert.ChangeType or a plain cast.
 */
using System;
using System.Globalization;

namespace Seagull.Framework.Extensions
{
    public static class ConversionExtensions
    {
        public static T ChangeType<T>(this object value)
        {
            return ChangeType<T>(value, CultureInfo.CurrentCulture);
        }

        public static T ChangeType<T>(this object value, CultureInfo cultureInfo)
        {

            Type t = typeof(T);

            if (value == null)
                return default(T);

            if (value is string)
            {
                if (t == typeof(Guid))
                {
                    if (String.IsNullOrEmpty(value as string))
                        return ChangeType<T>(Guid.Empty, cultureInfo);
                    else
                        return ChangeType<T>(new Guid(Convert.ToString(value, cultureInfo)), cultureInfo);
                }

                // An empty string aimed at any non-string type recurses with null, so "" becomes
                // default(T): null for int? and 0 for int.
                if (((string)value) == String.Empty &&
                    t != typeof(string))
                    return ChangeType<T>(null, cultureInfo);
            }
            else if (typeof(T) == typeof(string))
            {
                return ChangeType<T>(Convert.ToString(value, cultureInfo), cultureInfo);
            }

            // Nullable targets are converted through their underlying type: "5" to int? is
            // converted as int and then cast back to int?.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
                t = Nullable.GetUnderlyingType(t);

            bool canChangeType = t is IConvertible ||
                                    (t.IsValueType && !t.IsEnum);

            if (canChangeType)
            {
                return (T)Convert.ChangeType(value, t, cultureInfo);
            }

            return (T)value;
        }

    }
}
