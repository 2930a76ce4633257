using System;
using System.Collections.Generic;
using System.Linq;
using Seagull.Framework.Collections;
using Seagull.Framework.Serialization;
using Seagull.Framework.Utility;

namespace Seagull.Framework.JavaScriptEngine
{
    public static class VariableValueUtility
    {
        // -(2^53 -1) to 2^53 -1
        public const long MaxSafeInteger = 9007199254740991L;
        /// <summary>
        /// Integers beyond these bounds cannot be held exactly in a JavaScript number (a double).
        /// </summary>
        public const long MinSafeInteger = -9007199254740991L;

        #region Public Methods

        /// <summary>
        /// Valid types of variable value: null, SerializableString, DateTime, Primitive type ( numberic, char（will convert to string）, bool), Array
        /// Since we can't get valid value type from current variable value infomration object, need to coerce value
        /// used by CoerceVariableFromTagValueCommand, ScriptLibrary to set variable value
        /// </summary>
        /// <param name="valueObject">variable value to be coerced</param>
        public static object CoerceToValidVariableValue(object valueObject)
        {
            // Any exception during coercion falls through and the original value is returned
            // unchanged.
            try {
                // if valueObject is null, return null
                if (ReferenceEquals(valueObject, null)) {
                    return null;
                }
                // If it's V8 undefind type, return null
                switch (valueObject.GetType().FullName) {
                    // Matched by type name so this file needs no direct ClearScript type
                    // references; V8 script objects are dropped to null too.
                    case "Microsoft.ClearScript.Undefined":
                    case "Microsoft.ClearScript.V8.V8ScriptItem":
                        return null;
                }

                if (valueObject is SerializableString) {
                    return (valueObject as SerializableString).ToString();   // coerce to C# string
                }

                // If it's DateTime
                if (valueObject is DateTime) {
                    // Local and unspecified kinds are both converted to UTC.
                    return ((DateTime)valueObject).ToUniversalTime();  // Make sure valueObject is always in UTC DateTime !!
                }

                // if it's number 
                if (valueObject.IsNumericType()) {
                    double dblVal = Convert.ToDouble(valueObject);
                    // Whole numbers shrink to the smallest fitting type: 3.0 becomes int 3, 3e9
                    // becomes long, 1e16 stays double, 2.5 stays double.
                    if (Math.Truncate(dblVal) == dblVal) {
                        if (int.MinValue <= dblVal && dblVal <= int.MaxValue) {
                            return Convert.ToInt32(valueObject);
                        }
                        if (-MaxSafeInteger <= dblVal && dblVal <= MaxSafeInteger) {
                            return Convert.ToInt64(valueObject); // some variable values may be too big to use interger (it is a property)
                        }
                    }
                    return dblVal;
                }

                // if it's C# char, convert it to csharp string
                if (valueObject is char) {
                    return valueObject.ToString();
                }

                // If it's C# char array, convert each char element to csharp string
                if (valueObject is char[]) {
                    var chars4V8 = valueObject as char[];
                    var strs4V8 = new string[chars4V8.Length];
                    for (int i = 0; i < chars4V8.Length; i++) {
                        strs4V8[i] = chars4V8[i].ToString();
                    }
                    return new SparseObjectArray(strs4V8);
                }

                // if it's C# object array, convert it to V8 object array 
                if (valueObject is object[]) {
                    // Not returned here; it falls into the SparseObjectArray branch below so its
                    // elements get coerced too.
                    valueObject = new SparseObjectArray(valueObject as object[]);
                }

                // if it's V8 object array, coerce all elements to valid variable value
                if (valueObject is SparseObjectArray) {
                    // A reference-equality set of visited arrays stops endless recursion when
                    // arrays contain themselves or each other.
                    CoerceArrayElementToValidVariableValue(valueObject as SparseObjectArray, new HashSet<SparseObjectArray>(Seagull.Framework.Collections.ReferenceEqualityComparer.Instance));
                    return valueObject;
                }
            } catch { }

            // other cases return original value
            return valueObject;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Coerce elements of array to valid variable value
        /// </summary>
        static private void CoerceArrayElementToValidVariableValue(SparseObjectArray objectArray, HashSet<SparseObjectArray> doneArrays)
        {
            // Each array is processed once, so shared or cyclic arrays are not coerced twice.
            if(doneArrays.Contains(objectArray)) return;
            doneArrays.Add(objectArray);

            foreach(var i in objectArray.Indexes) {
                if(objectArray[i] is object[]) {
                    // Nested object arrays are replaced in place before recursing so the parent
                    // holds the wrapped array.
                    objectArray[i] = new SparseObjectArray(objectArray[i] as object[]);
                }
                if(objectArray[i] is SparseObjectArray) {
                    CoerceArrayElementToValidVariableValue(objectArray[i] as SparseObjectArray, doneArrays);
                } else {
                    objectArray[i] = CoerceToValidVariableValue(objectArray[i]);    // other cases call general method Coerce()
                }
            }            
        }

        #endregion
    }
}
