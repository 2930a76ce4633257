/*
 * Exposes host services to scripts run by the JavaScriptEngine it is built with: variable access
 * through an optional value source, stable object ids, type names, byte copying between .NET
 * arrays and engine buffers, and construction of script-visible types. Objects whose type carries
 * ScriptVisibleAttribute reach scripts inside SiObjectWrapper instances, which are built by
 * TryWrapObject and cached, so createObject and wrapObject give one wrapper per object and
 * unwrapObject gives back the inner instance.
 */
using Microsoft.ClearScript.JavaScript;
using Seagull.Framework.JavaScriptEngine.ScriptInterop;
using Seagull.Framework.Utility;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System;
using System.Reflection;

namespace Seagull.Framework.JavaScriptEngine
{
    public class JavaScriptEngineHelper
    {
        /// <summary>
        /// Stays null until SetVariableValueSource is called. Until then getVariableValue returns
        /// null and setVariableValue does nothing.
        /// </summary>
        IVariableValueSource _variableValueSource;
        JavaScriptEngine _javaScriptEngine;

        public JavaScriptEngineHelper(JavaScriptEngine javaScriptEngine)
        {
            _javaScriptEngine = javaScriptEngine;
        }

        internal void SetVariableValueSource(IVariableValueSource variableValueSource)
        {
            _variableValueSource = variableValueSource;
        }

        public object getVariableValue(string name)
        {
            if (_variableValueSource != null)
            {
                return _variableValueSource.GetValue(name);
            }
            return null;
        }

        public void setVariableValue(string name, object value)
        {
            if (_variableValueSource != null)
            {
                _variableValueSource.SetValue(name, value);
            }
        }

        public bool isEngineBuiltinName(string name)
        {
            return JavaScriptEngine.BuiltinNames.Contains(name);
        }

        #region ObjectIDGenerator

        ObjectIDGenerator _objectIDGenerator = new ObjectIDGenerator();

        public string getUniqueId(object obj)
        {
            bool firstTime;
            // The generator gives one id per object instance, so passing the same object again
            // returns the same string. The first-time flag is not used.
            return _objectIDGenerator.GetId(obj, out firstTime).ToString();
        }
#endregion

        /// <summary>
        /// Checks run in order, so a value accepted by IsNumericType reports Number before the
        /// later tests. Null gives an empty string and anything else its CLR type name, e.g. a
        /// DateTime gives DateTime.
        /// </summary>
        public string getTypeName(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            if (obj.IsNumericType())
            {
                return "Number";
            }
            if (obj is bool)
            {
                return "Boolean";
            }
            if (obj is string)
            {
                return "String";
            }
            if (obj is SparseObjectArray)
            {
                return "ObjectArray";
            }
            if (obj is byte[])
            {
                return "ByteArray";
            }
            return obj.GetType().Name;
        }

        #region Byte Array Support
        public void writeBytesToArrayBuffer(byte[] sourceByteArray, IArrayBuffer destArrayBuffer)
        {
            if (destArrayBuffer != null && sourceByteArray != null)
            {
                // The count written is the larger of the source length and the buffer size. When
                // both are zero, no write is made.
                var size = Math.Max((ulong)sourceByteArray.Length, destArrayBuffer.Size);
                if (size > 0)
                {
                    destArrayBuffer.WriteBytes(sourceByteArray, 0, size, 0);
                }
            }
        }

        public byte[] getBytesFromByteTypedArray(ITypedArray<byte> byteTypedArray)
        {
            if (byteTypedArray == null)
            {
                return null;
            }

            // An empty typed array yields a new empty array without reading from the engine.
            if (byteTypedArray.Length == 0)
            {
                return new byte[0];
            }

            return byteTypedArray.GetBytes();
        }
#endregion

        public SparseObjectArray createSparseObjectArray(int length)
        {
            return new SparseObjectArray(length);
        }

        public object createObject(string typeName, object args)
        {
            // Script arguments arrive either as a SparseObjectArray or as an object array, and
            // anything else means no arguments. A SparseObjectArray is flattened into a dense
            // array of its Length with unset slots left null, so length 3 with only index 2 set
            // gives null, null, value.
            object[] convertedArgs;
            if (args is SparseObjectArray)
            {
                SparseObjectArray sparseObj = args as SparseObjectArray;
                convertedArgs = new object[sparseObj.Length];
                foreach (var idx in sparseObj.Indexes)
                {
                    convertedArgs[idx] = sparseObj[idx];
                }
            }
            else
            {
                convertedArgs = (args as object[]) ?? new object[] { };
            }

            // Types are matched by simple name only, and when several match, the first one
            // returned is used.
            var types = ScriptVisibleUtilities.GetScriptVisibleTypes().Where(t => t.Name == typeName);
            if (types.Count() == 0)
            {
                return null;
            }

            var constructors = types.ElementAt(0).GetConstructors();
            if (constructors.Length == 0)
            {
                return null;
            }

            // Only a public constructor marked ScriptVisible is used. A missing type, constructor
            // or marked constructor makes the call return null.
            var ctor = constructors.FirstOrDefault(info => info.GetCustomAttributes(typeof(ScriptVisibleAttribute), false).Any());
            if (ctor == null)
            {
                return null;
            }

            // The argument array is passed by reference, so the helper may adjust or replace it to
            // fit the constructor's parameters before Invoke.
            SiObjectWrapper.FixMethodParameterMismatchInvokedFromJavaScript(ctor.GetParameters(), ref convertedArgs, _javaScriptEngine);

            var newObj = ctor.Invoke(convertedArgs);
            return wrapObject(newObj);
        }

        /// <summary>
        /// Maps each wrapped object to its wrapper, so wrapping the same object again returns the
        /// same wrapper instance. Lookups use the object's own Equals and GetHashCode.
        /// </summary>
        Dictionary<object, object> _objectToWrapperMap = new Dictionary<object, object>();

        // Does nothing if the object type does not have the ScriptVisible attribute
        public object wrapObject(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            // Wrapping one more time doesn't make sense, do nothing
            if (obj is SiObjectWrapper)
            {
                return obj;
            }
            // If the object has been wrapped beofore, use the existing wrapper
            if (_objectToWrapperMap.ContainsKey(obj))
            {
                return _objectToWrapperMap[obj];
            }
            SiObjectWrapper soWrapper;
            if (TryWrapObject(obj, out soWrapper))
            {
                _objectToWrapperMap[obj] = soWrapper;
                return soWrapper;
            }
            // Objects that cannot be wrapped are returned unchanged and are not cached, so each
            // later call tries wrapping again.
            return obj;
        }

        public object unwrapObject(object obj)
        {
            var wrapper = obj as SiObjectWrapper;
            if (wrapper != null)
            {
                return wrapper.WrappedObject;
            }
            return obj;
        }

        public object exchangeObject { get; set; }

        public void writeLine(string format, params object[] args)
        {

        }

        #region Private Methods

        private bool TryWrapObject(object obj, out SiObjectWrapper wrappingObj)
        {
            wrappingObj = null;
            if (obj == null)
            {
                return false;
            }
            // Only attributes declared on the object's own type count, since inherited ones are
            // not searched. The first attribute's WrapperClass is built with the object and the
            // engine as constructor arguments, and any exception or a non-SiObjectWrapper result
            // gives false.
            object[] attribs = obj.GetType().GetCustomAttributes(typeof(ScriptVisibleAttribute), false);
            if (attribs == null || attribs.Length == 0)
            {
                return false;
            }
            try
            {
                wrappingObj = Activator.CreateInstance((attribs[0] as ScriptVisibleAttribute).WrapperClass, new[] { obj, _javaScriptEngine }) as SiObjectWrapper;
                return wrappingObj != null;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
