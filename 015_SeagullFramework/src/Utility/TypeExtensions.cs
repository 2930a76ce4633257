using System;
using System.Collections.Generic;
using System.Linq;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Classifies values and type names against fixed sets of built-in numeric types. Char, Boolean
    /// and IntPtr are not included.
    /// </summary>
    public static class TypeExtensions
    {
        // ****************************************
        // Data
        // ****************************************

        public static readonly HashSet<Type> NumericTypes = new HashSet<Type>() { typeof(Byte), typeof(SByte), typeof(Decimal), typeof(Double), typeof(Single), typeof(Int32), typeof(UInt32), typeof(Int64), typeof(UInt64), typeof(Int16), typeof(UInt16) };
        /// <summary>
        /// Decimal counts as floating here, so each numeric type is in exactly one of FloatingTypes
        /// or IntegralTypes.
        /// </summary>
        public static readonly HashSet<Type> FloatingTypes = new HashSet<Type>() { typeof(Decimal), typeof(Double), typeof(Single) };
        public static readonly HashSet<Type> IntegralTypes = new HashSet<Type>() { typeof(Byte), typeof(SByte), typeof(Int32), typeof(UInt32), typeof(Int64), typeof(UInt64), typeof(Int16), typeof(UInt16) };

        // ****************************************
        // Methods
        // ****************************************

        /// <summary>
        /// Returns true if an instance of a number.
        /// </summary>
        public static bool IsNumericType(this object toTest)
        {
            if (toTest == null)
            {
                return false;
            }
            else
            {
                // GetType returns the exact runtime type. An enum value is therefore not numeric,
                // while a boxed nullable int is tested as Int32.
                return NumericTypes.Contains(toTest.GetType());
            }
        }

        /// <summary>
        /// Returns true if a type that represents a number.
        /// </summary>
        public static bool IsNumericTypeName(this string fullName)
        {
            if (string.IsNullOrWhiteSpace(fullName))
            {
                return false;
            }
            else
            {
                // Matches Type.FullName exactly and case-sensitively: "System.Int32" matches, but
                // "int" and "Int32" do not.
                return NumericTypes.Any(t => t.FullName == fullName);
            }
        }
        /// <summary>
        /// Returns true if an instance of a floating type number.
        /// </summary>
        public static bool IsFloatingType(this object toTest)
        {
            if (toTest == null)
            {
                return false;
            }
            else
            {
                return FloatingTypes.Contains(toTest.GetType());
            }
        }

        /// <summary>
        /// Returns true if a type that represents a floating type number.
        /// </summary>
        public static bool IsFloatingTypeName(this string fullName)
        {
            if (string.IsNullOrWhiteSpace(fullName))
            {
                return false;
            }
            else
            {
                return FloatingTypes.Any(t => t.FullName == fullName);
            }
        }

        /// <summary>
        /// Returns true if an instance of an integral type number.
        /// </summary>
        public static bool IsIntegralType(this object toTest)
        {
            if (toTest == null)
            {
                return false;
            }
            else
            {
                return IntegralTypes.Contains(toTest.GetType());
            }
        }


        /// <summary>
        /// Returns true if a type that represents an integral type number.
        /// </summary>
        public static bool IsIntegralTypeName(this string fullName)
        {
            if (string.IsNullOrWhiteSpace(fullName))
            {
                return false;
            }
            else
            {
                return IntegralTypes.Any(t => t.FullName == fullName);
            }
        }

        public static string GetShortTypeName(this string fullName)
        {
            if (string.IsNullOrWhiteSpace(fullName))
            {
                return null;
            }
            else
            {
                // Exceptions from malformed names are swallowed, so the method answers null
                // instead of throwing.
                try
                {
                    // A name without an assembly qualifier resolves only from the calling assembly
                    // or mscorlib; otherwise GetType returns null. Example: "System.Int32" gives
                    // "Int32".
                    var t = Type.GetType(fullName);

                    if (t != null)
                    {
                        return t.Name;
                    }
                }
                catch { } // oh well
            }
            return null;
        }
    }
}
