/*
 * Runs JavaScript expressions and code in a V8 engine, with values passed to and from host
 * variables. The V8 engine is created on first use of V8Engine. That first use records the global
 * builtin names once per process and registers host objects and script-visible types. It also
 * installs JavaScript helpers that convert values between host and JS forms, map converted objects
 * both ways, and expose variables through Variables, System and Global. Evaluate and Execute pass
 * text through the helper's exchangeObject field into eval, so the helper is state shared by C#
 * and script. Reset deletes user globals so an instance can be reused, and Dispose releases the V8
 * engine.
 */
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Seagull.Framework.JavaScriptEngine.ScriptInterop;
using System.Text;
using System.Dynamic;

namespace Seagull.Framework.JavaScriptEngine
{
   /// <summary>
   /// Each instance owns at most one V8 engine at a time, built lazily and dropped by Dispose. The
   /// JavaScriptEngineHelper instance is replaced on each successful Reset.
   /// </summary>
   public class JavaScriptEngine : IDisposable
   {
      /// <summary>
      /// Only the helper is created here, bound to this instance. No V8 engine exists until a
      /// member first reads V8Engine, so construction does no script work.
      /// </summary>
      public JavaScriptEngine()
      {
         _engineHelper = new JavaScriptEngineHelper(this);
      }

      // Cannot call from constructor as it cause deadlock when there are multiple instances of the type (existing or newly created)
      public void PreloadLibrary(string libraryCode)
      {
         // The flag is set before compiling, so even a library that fails to compile makes every
         // later Reset return false for this instance.
         _hasPreloadLibrary = true;

         // Reading V8Engine here runs the full engine setup first. The library therefore runs
         // after all helper functions, host objects and script-visible classes exist, and it may
         // use them.
         using (V8Script compiledLibraryCode = V8Engine.Compile(libraryCode))
            V8Engine.Execute(compiledLibraryCode);
      }

      /// <summary>
      /// Returns the expression's value converted to a host value and then normalized by
      /// VariableValueUtility. A null exchanged value is returned as null. A ClearScript Undefined
      /// raises ScriptMissingReturnValue, and any other ClearScript type raises
      /// ScriptInvalidReturnValue. Every failure reaches the caller as a JavaScriptException that
      /// carries the expression.
      /// </summary>
      public object Evaluate(string expression)
      {
         try
         {
            try
            {
               // The same helper field first carries the expression text into script and then
               // receives the converted result. The write, the script run and the read below must
               // therefore happen in that order, with no other use of this instance in between.
               _engineHelper.exchangeObject = expression;

               // Passes the 'expression' as an argument to 'eval()', as opposed to appending to 'eval()' statement. 
               // The later can pose a problem if the expression includes closed single quote, e.g., ", if (json["Age"] == null) \"UnknownAge\" elseif (true) \"18-20\" else \"Adult\"\""
               using (V8Script compiledEvalCode = V8Engine.Compile("_____engineHelper.exchangeObject = _____convertJsObjectToHostObject(eval(_____engineHelper.exchangeObject));"))
               V8Engine.Execute(compiledEvalCode);

               // The script has already passed this value through
               // _____convertJsObjectToHostObject, so JS arrays, typed byte arrays and dates
               // arrive as host objects here.
               object retVal = _engineHelper.exchangeObject;
               if (retVal == null)
                  return null;

               // Before Microsoft.ClearScript.Undefined was converted to null in Seagull code, it used to return its unique string as the result in type conversion.
               string retValTypeName = retVal.GetType().FullName;
               // The check is on the namespace prefix, so any ClearScript type that survived
               // conversion is refused rather than returned. For example, a JS value that reached
               // unwrapObject unconverted and came back as Undefined or as a script object.
               if (retValTypeName.StartsWith("Microsoft.ClearScript."))
               {
                  // JS undefined falls through every branch of _____convertJsObjectToHostObject
                  // into unwrapObject. When that yields ClearScript's Undefined, this case
                  // applies.
                  if (retValTypeName == "Microsoft.ClearScript.Undefined")
                     throw new JavaScriptException(JavaScriptException.ErrorCode.ScriptMissingReturnValue, expression);

                  throw new JavaScriptException(JavaScriptException.ErrorCode.ScriptInvalidReturnValue, expression);
               }

               // Final shaping of the value is left to
               // VariableValueUtility.CoerceToValidVariableValue; its result is what callers
               // receive.
               return VariableValueUtility.CoerceToValidVariableValue(retVal);
            }
            catch (ScriptEngineException engineException)
            {
               // Script engine may throw TargetInvocationException if a .NET function invoked by the script encounters an error.
               // We decompose and rethrow the exception to help upper layer identify the root cause of an error. 
               if (engineException.InnerException is TargetInvocationException)
               {
                  // A host method called from script may throw through one or more
                  // TargetInvocationException layers. The loop strips all of them, so
                  // HostCodeExecutionFailed carries the first exception that is not such a
                  // wrapper.
                  Exception innerMostException = engineException.InnerException;
                  while (innerMostException is TargetInvocationException)
                     innerMostException = innerMostException.InnerException;

                  throw new JavaScriptException(JavaScriptException.ErrorCode.HostCodeExecutionFailed, expression, innerMostException);
               }
               else
               {
                  // Syntax errors and errors thrown by the script itself land here, with the
                  // engine exception kept as the inner exception.
                  throw new JavaScriptException(JavaScriptException.ErrorCode.ScriptExecutionFailed, expression, engineException);
               }
            }
            catch (Exception ex)
            {
               // Propagate re-throws for inner exceptions that are already JavaScritEngineException.
               if (ex is JavaScriptException)
                  throw;

               // The JavaScriptExceptions thrown inside the inner try are caught here and rethrown
               // unchanged. Exceptions from the sibling ScriptEngineException handler never reach
               // this handler. Anything else, such as a failure in coercion, becomes
               // ScriptEvaluationFailed.
               throw new JavaScriptException(JavaScriptException.ErrorCode.ScriptEvaluationFailed, expression, ex);
            }
         }
         finally
         {
            // The finally runs after successful and failing evaluations alike. At Int32.MaxValue
            // the counter wraps to 0 instead of overflowing.
            if (_evaluateCount < Int32.MaxValue)
               ++_evaluateCount;
            else
               _evaluateCount = 0;

            // Every fifth evaluation (counts 5, 10, 15, ...) forces a full V8 collection, which
            // bounds engine memory at the cost of that call's latency. The value 0 set by a wrap
            // also triggers a collection.
            if (_evaluateCount % 5 == 0)
               V8Engine.CollectGarbage(true);
         }
      }

      /// <summary>
      /// Runs code only for its effects. Unlike Evaluate, the result of eval is discarded without
      /// conversion, ClearScript exceptions reach the caller unwrapped, and the collection counter
      /// is not advanced.
      /// </summary>
      public void Execute(string code)
      {
         // The exchange field holds the code while the eval below reads it, so it must not be
         // overwritten before Execute returns.
         _engineHelper.exchangeObject = code;

         // Passes the 'expression' as an argument to 'eval()', as opposed to appending to 'eval()' statement. 
         // The later can pose a problem if the expression includes closed single quote, e.g., ", if (json["Age"] == null) \"UnknownAge\" elseif (true) \"18-20\" else \"Adult\"\""
         V8Engine.Execute("eval(_____engineHelper.exchangeObject);");
      }

      /// <summary>
      /// Returns the names of the global object's own properties as they were just after V8 engine
      /// creation, before any host object or helper was added. The list is static and captured only
      /// once per process.
      /// </summary>
      public static IEnumerable<string> BuiltinNames
      {
         get
         {
            // When no engine has been built yet, a pooled instance is borrowed and its V8Engine
            // getter is touched, because that getter's first run fills _builtinNames. The finally
            // returns the instance to the pool even if engine creation throws.
            if (_builtinNames == null)
            {
               JavaScriptEngine instance = JavaScriptEnginePool.Instance.AcquireEngine();
               try
               {
                  // The value is unused; only the getter's side effect of creating the engine and
                  // capturing the names matters.
                  var unused = instance.V8Engine;
               }
               finally
               {
                  JavaScriptEnginePool.Instance.ReleaseEngine(instance);
               }
            }

            return _builtinNames;
         }
      }

      /// <summary>
      /// The source is held only by the current helper, which script reaches through
      /// Variables.getValue and setValue. Nothing here hands it to the new helper that Reset
      /// creates.
      /// </summary>
      internal void SetVariableValueSource(IVariableValueSource variableValueSource)
      {
         _engineHelper.SetVariableValueSource(variableValueSource);
      }

      /// <summary>
      /// Builds and configures the V8 engine on first access and returns the cached engine after
      /// that. The order of setup steps matters, because each later script block calls names that
      /// the earlier steps define.
      /// </summary>
      private V8ScriptEngine V8Engine
      {
         get
         {
            // Only the static builtin-name capture below is locked. The instance field itself is
            // tested and set without synchronization.
            if (_v8Engine == null)
            {
               _v8Engine = new V8ScriptEngine();

               // Get the list of builtin names so that JavaScriptEngine can avoid deleting them when calling Reset().
               if (_builtinNames == null)
               {
                  // Double-checked locking: several instances may build engines at the same time,
                  // and only the first to take the lock captures the names.
                  lock (_builtinNameLock)
                  {
                     // Check if other thread already performed the initalization.
                     if (_builtinNames == null)
                     {
                        // This runs before any AddHostObject or Execute call, so the list holds
                        // only V8's own globals. The names are joined with ';' and split back, so
                        // 'Object;Function;Array' becomes three entries.
                        string builtinNamesStr = _v8Engine.Evaluate("Object.getOwnPropertyNames(this).join(';')") as string;
                        _builtinNames = builtinNamesStr.Split(';');
                     }
                  }
               }

               // _____engineHelper is registered first because every later script block calls it.
               // _____lib exposes mscorlib and System.Core types, which the converters use as
               // _____lib.System.Double and _____lib.System.DateTime. _____host gives script
               // ClearScript's HostFunctions.
               _v8Engine.AddHostObject("_____engineHelper", _engineHelper);
               _v8Engine.AddHostObject("_____lib", new HostTypeCollection("mscorlib", "System.Core"));
               _v8Engine.AddHostObject("_____host", new HostFunctions());

               // Add all script visible types to engine. It needs to come after _____engineHelper because the script code references it.
               AddScriptVisibleTypes(_v8Engine);

               // Create 'id' function in JavaScript to emu Object.id() method on all platforms.
               _v8Engine.Execute(@"
                                 (function() {
                                    if (typeof Object.id == 'undefined')
                                    {
                                       var id = 0;

                                       Object.id = function(o)
                                       {
                                          if (typeof o.__uniqueid == 'undefined' )
                                          {
                                             Object.defineProperty(o, '__uniqueid', {
                                                                                       value: ++id,
                                                                                       enumerable: false,
                                                                                       writable: false
                                                                                    });
                                          }

                                          return o.__uniqueid;
                                       };
                                    }
                                 })();");

               // Reset() doesn't just delete the builtin variables. Global builtin functions are objects too. So need to handle them specially.
               _v8Engine.Execute(@"
                                 function _____emptyFunction(...args) {};
                                 function _____createImmutableProxy(obj)
                                 {
                                    var handler = 
                                    {
                                       get(target, property, receiver)
                                       {
                                          if (property == '_____target')
                                             return target;

                                          if (target instanceof Uint8Array)
                                          {
                                             var disallowedFunctionNames = ['copyWithin', 'fill', 'reverse', 'set', 'sort'];
                                             if (disallowedFunctionNames.includes(String(property)))
                                                return _____emptyFunction;
                                          }

                                          if (target instanceof Array)
                                          {
                                             var disallowedFunctionNames = ['copyWithin', 'fill', 'pop', 'push', 'reverse', 'shift', 'splice', 'unshift', 'sort'];
                                             if (disallowedFunctionNames.includes(String(property)))
                                                return _____emptyFunction;
                                          }

                                          if (target instanceof Date)
                                          {
                                             if (String(property).startsWith('set'))
                                                return _____emptyFunction;
                                          }

                                          var value = target[property];

                                          if (_____isFunction(value))
                                          {
                                             return function (...args) {
                                                var result = value.apply(target, args);
                                                return result;
                                             };
                                          }
                                          else
                                          {
                                             return value;
                                          }
                                       },

                                       set: function(target, property, value, receiver)
                                       {
                                          return true; // Property setting is unconditionally rejected.
                                       }
                                    };
                                    
                                    if (!obj.hasOwnProperty('readonly'))
                                    {
                                       Object.defineProperty(obj, 'readonly', {
                                                                                 configurable: false,
                                                                                 enumerable:   true,
                                                                                 writable:     false,
                                                                                 value:        true
                                                                              });
                                    }
                                    return new Proxy(obj, handler);
                                 }

                                 function _____isFunction(functionToCheck)
                                 {
                                    var getType = {};
                                    return functionToCheck && getType.toString.call(functionToCheck) === '[object Function]';
                                 }");

               // Dynamically create a System/Global object for accessing global variables with their full path names.
               // User can now use syntax like 'System.Object.Count' instead of "Variable.getValue('Object.Count')".
               _v8Engine.Execute(@"
                                 // Use Proxy to intercept accessing the properties of the System/Global object to emulate accessing a 'System.' or 'Global.' -prefixed variable.
                                 var System = new Proxy({}, {
                                                                get: function(target, name)
                                                                {
                                                                   try
                                                                   {
                                                                      return Variables.getValue('System.' + name);
                                                                   }
                                                                   catch (err)
                                                                   {
                                                                      return undefined;
                                                                   }
                                                                },
                                                                set: function(target, name, value)
                                                                {
                                                                   // No effect.
                                                                }
                                                            });

                                 var Global = new Proxy({}, {
                                                                get: function(target, name)
                                                                {
                                                                   try
                                                                   {
                                                                      return Variables.getValue('Global.' + name);
                                                                   }
                                                                   catch (err)
                                                                   {
                                                                      return undefined;
                                                                   }                                                                   
                                                                },
                                                                set: function(target, name, value)
                                                                {
                                                                   Variables.setValue('Global.' + name, value);
                                                                }
                                                            });

                                 ");

               // Use 'Variable' class to expose static methods instead of functions for easier management.
               _v8Engine.Execute(@"
                                 class Variables
                                 {                
                                    constructor()
                                    {
                                       throw new TypeError('Variables is not a constructor');
                                    }

                                    static getValue(variableName)
                                    {
                                       return _____convertHostObjectToJsObject(_____engineHelper.getVariableValue(variableName));
                                    };

                                    static setValue(variableName, variableValue)
                                    {
                                       _____engineHelper.setVariableValue(variableName, _____convertJsObjectToHostObject(variableValue));
                                    };
                                 };
                                 ");

               // Two plain-object maps are kept, keyed by ids. Host ids come from
               // _____engineHelper.getUniqueId, and JS ids come from Object.id defined above,
               // which stamps an object once with a non-enumerable __uniqueid. A proxy from
               // _____createImmutableProxy answers '_____target' with its target, so a proxy and
               // its target share one id. One call fills both directions, so a value converted
               // either way converts back to the same counterpart. Reset empties both maps through
               // reset().
               _v8Engine.Execute(@"
                                 class _____objectMappings
                                 {
                                    static reset()
                                    {
                                       _____objectMappings.hostToJsMap = new Object();
                                       _____objectMappings.jsToHostMap = new Object();
                                    };

                                    static mapHostObjectToJsObject(hostObject, jsObject)
                                    {
                                       var hostObjectId = _____engineHelper.getUniqueId(hostObject);
                                       _____objectMappings.hostToJsMap[hostObjectId] = jsObject;

                                       var jsObjectId = Object.id((jsObject._____target === undefined) ? jsObject : jsObject._____target);
                                       _____objectMappings.jsToHostMap[jsObjectId] = hostObject;
                                    };

                                    static mapJsObjectToHostObject(jsObject, hostObject)
                                    {
                                       _____objectMappings.mapHostObjectToJsObject(hostObject, jsObject);
                                    };

                                    static getHostObjectFromJsObject(jsObject)
                                    {
                                       var jsObjectId = Object.id((jsObject._____target === undefined) ? jsObject : jsObject._____target);
                                       return _____objectMappings.jsToHostMap[jsObjectId];
                                    };

                                    static getJsObjectFromHostObject(hostObject)
                                    {
                                       var hostObjectId = _____engineHelper.getUniqueId(hostObject);
                                       return _____objectMappings.hostToJsMap[hostObjectId];
                                    };
                                 };
                                 _____objectMappings.reset();
                                 ");

               // Branches on the helper's type name. Strings and booleans pass through. Double
               // special values map to Number constants, with MinValue becoming -Number.MAX_VALUE.
               // Byte arrays and object arrays become read-only proxies cached in
               // _____objectMappings, so one host array always yields one JS object. An object
               // array registers its proxy before converting elements, so an array that contains
               // itself resolves to the cached proxy instead of recursing forever. Only indexes in
               // hostObject.Indexes are copied, and others stay as holes. DateTime becomes a
               // read-only Date set field by field. Other values and any error fall through to
               // wrapObject.
               _v8Engine.Execute(@"
                                 function _____convertHostObjectToJsObject(hostObject) 
                                 {
                                    if (hostObject == null)
                                    {
                                       return hostObject;
                                    }

                                    try
                                    {
                                       if (_____engineHelper.getTypeName(hostObject) == 'String')
                                       {
                                          return hostObject;
                                       }

                                       if (_____engineHelper.getTypeName(hostObject) == 'Number')
                                       {
                                          if (hostObject == _____lib.System.Double.MaxValue)
                                             return Number.MAX_VALUE;

                                          if (hostObject == _____lib.System.Double.MinValue)
                                             return -Number.MAX_VALUE;
      
                                          if (_____lib.System.Double.IsNaN(hostObject))
                                             return Number.NaN;

                                          if (hostObject == _____lib.System.Double.Epsilon)
                                             return Number.EPSILON;

                                          if (hostObject == _____lib.System.Double.NegativeInfinity)
                                             return Number.NEGATIVE_INFINITY;

                                          if (hostObject == _____lib.System.Double.PositiveInfinity)
                                             return Number.POSITIVE_INFINITY;

                                          return hostObject;
                                       }

                                       if (_____engineHelper.getTypeName(hostObject) == 'Boolean')
                                       {
                                          return hostObject;
                                       }

                                       if (_____engineHelper.getTypeName(hostObject) == 'ByteArray')
                                       {
                                          var mappedJsObject = _____objectMappings.getJsObjectFromHostObject(hostObject);                 
                                          if (mappedJsObject != undefined)
                                               return mappedJsObject;

                                          var arrayBuffer = new ArrayBuffer(hostObject.Length);
                                          _____engineHelper.writeBytesToArrayBuffer(hostObject, arrayBuffer);
                                          var jsByteArray = _____createImmutableProxy(new Uint8Array(arrayBuffer));
                                          _____objectMappings.mapHostObjectToJsObject(hostObject, jsByteArray);
                                          return jsByteArray;
                                       }

                                       if (_____engineHelper.getTypeName(hostObject) == 'ObjectArray')
                                       {
                                          var mappedJsObject = _____objectMappings.getJsObjectFromHostObject(hostObject);                 
                                          if (mappedJsObject != undefined)
                                               return mappedJsObject;

                                          var jsArray = new Array(hostObject.Length);
                                          var jsArrayImmutableProxy = _____createImmutableProxy(jsArray);
                                          _____objectMappings.mapHostObjectToJsObject(hostObject, jsArrayImmutableProxy);

                                          // Copy hostObject array elements to JsArray and convert the elements to JavaScript objects.
                                          var indexList = hostObject.Indexes.ToList();
                                          for (var i = 0; i < indexList.Count; ++i)
                                          {
                                             var index = indexList[i];
                                             jsArray[index] = _____convertHostObjectToJsObject(hostObject[index]);
                                          }
                                          
                                          return jsArrayImmutableProxy; // Returns the immutable proxy.
                                       }

                                       if (_____engineHelper.getTypeName(hostObject) == 'DateTime')
                                       {
                                          if (hostObject.Kind.ToString() == 'Utc')
                                          {
                                             // Dont use 'return new Date(Date.UTC(hostObject.Year, hostObject.Month - 1, hostObject.Day, hostObject.Hour, hostObject.Minute, hostObject.Second, hostObject.Millisecond));'
                                             // Date object assumes the number for year starts from 1900, unless explicitly use setUTCFullYear();
                                             var date = new Date();
                                             date.setUTCFullYear(hostObject.Year, hostObject.Month - 1, hostObject.Day);
                                             date.setUTCMonth(hostObject.Month - 1);
                                             date.setUTCDate(hostObject.Day);
                                             date.setUTCHours(hostObject.Hour);
                                             date.setUTCMinutes(hostObject.Minute);
                                             date.setUTCSeconds(hostObject.Second);
                                             date.setUTCMilliseconds(hostObject.Millisecond);
                                             return _____createImmutableProxy(date);
                                          }  
                                          else // Non-UTC Kind, converted as if a Local Kind. But this should not happend. See comment in VariableValueUtility.CoerceToValidVariableValue().
                                          {
                                             // Dont use 'return new Date(hostObject.Year, hostObject.Month - 1, hostObject.Day, hostObject.Hour, hostObject.Minute, hostObject.Second, hostObject.Millisecond);'
                                             // Date object assumes the number for year starts from 1900, unless explicitly use setFullYear();
                                             var date = new Date();
                                             date.setFullYear(hostObject.Year, hostObject.Month - 1, hostObject.Day);
                                             date.setMonth(hostObject.Month - 1);
                                             date.setDate(hostObject.Day);
                                             date.setHours(hostObject.Hour);
                                             date.setMinutes(hostObject.Minute);
                                             date.setSeconds(hostObject.Second);
                                             date.setMilliseconds(hostObject.Millisecond);
                                             return _____createImmutableProxy(date);
                                          }
                                       }
                                    } 
                                    catch (err)
                                    {
                                       // This should never happen. Catch to avoid unexpected bug bringing down the client code.
                                    }

                                    return _____engineHelper.wrapObject(hostObject);
                                 }");

               // Reverses the other converter. Null, strings and booleans pass through, and
               // several Number constants become Double fields. A Uint8Array, or its proxy,
               // becomes a host byte array. An Array becomes a sparse host array registered before
               // its elements are converted, so self-references terminate. A Date becomes a Utc
               // DateTime built from the UTC getters. Cached mappings let a proxy made by the
               // other converter return its original host object. Undefined matches no check and
               // reaches unwrapObject. forEach skips holes, and the undefined test also skips
               // explicitly undefined elements, leaving those host indexes unset.
               _v8Engine.Execute(@"
                                 function _____convertJsObjectToHostObject(jsObject) 
                                 { 
                                    try
                                    {
                                       if (jsObject === null)   // Note the === checks for identify (reference) equality. (undefined == null) is true but (undefined === null) is false.
                                       {
                                          return jsObject;
                                       }

                                       if ((typeof jsObject) == 'string')
                                       {
                                          return jsObject;
                                       }

                                       if ((typeof jsObject) == 'number')
                                       {
                                          if (jsObject == Number.MAX_VALUE)
                                             return _____lib.System.Double.MaxValue;

                                          if (jsObject == Number.MIN_VALUE)
                                             return _____lib.System.Double.MinValue;
      
                                          if (isNaN(jsObject))
                                             return _____lib.System.Double.NaN;

                                          if (jsObject == Number.EPSILON)
                                             return _____lib.System.Double.Epsilon;

                                          if (jsObject == Number.NEGATIVE_INFINITY)
                                             return _____lib.System.Double.NegativeInfinity;

                                          if (jsObject == Number.POSITIVE_INFINITY)
                                             return _____lib.System.Double.PositiveInfinity;

                                          return jsObject;
                                       }

                                       if ((typeof jsObject) == 'boolean')
                                       {
                                          return jsObject;
                                       }

                                       if (jsObject instanceof Uint8Array)
                                       {
                                          var mappedHostObject = _____objectMappings.getHostObjectFromJsObject(jsObject);
                                          if (mappedHostObject != undefined)
                                             return mappedHostObject;

                                          var hostByteArray = _____engineHelper.getBytesFromByteTypedArray((jsObject._____target === undefined) ? jsObject : jsObject._____target);
                                          _____objectMappings.mapJsObjectToHostObject(jsObject, hostByteArray);
                                          return hostByteArray;
                                       }

                                       if (jsObject instanceof Array)
                                       {
                                          var mappedHostObject = _____objectMappings.getHostObjectFromJsObject(jsObject);
                                          if (mappedHostObject != undefined)
                                             return mappedHostObject;

                                          // Elements with indexes greater than 10M are trimmed. Using JavaScript Array's forEach() to enumerate non-undefined element is very slow when length is large. Set a limit to avoid unreasonable wait.
                                          if (jsObject.length > 10000000)
                                             jsObject = jsObject.slice(0, 10000000);

                                          // The SparseObjectArray is the .NET counterpart of JavaScript Array.
                                          var hostObjectArray = _____engineHelper.createSparseObjectArray(jsObject.length);
                                          _____objectMappings.mapJsObjectToHostObject(jsObject, hostObjectArray);

                                          jsObject.forEach((elem, index) => 
                                          {
                                             if (jsObject[index] === undefined)
                                                return;

                                             hostObjectArray[index] = _____convertJsObjectToHostObject(jsObject[index]);
                                          });

                                          return hostObjectArray;
                                       }

                                       if (jsObject instanceof Date)
                                       {
                                          // Returns a DateTime of UTC kind. See comment in VariableValueUtility.CoerceToValidVariableValue().
                                          return new _____lib.System.DateTime(jsObject.getUTCFullYear(), jsObject.getUTCMonth() + 1, jsObject.getUTCDate(), 
                                                                              jsObject.getUTCHours(),    jsObject.getUTCMinutes(),   jsObject.getUTCSeconds(), jsObject.getUTCMilliseconds(),
                                                                              _____lib.System.DateTimeKind.Utc);
                                       }
                                    }
                                    catch (err)
                                    {
                                       // Catch to ignore exceptions like OutOfMemory. The original JavaScript object will be returned and replaced by a null value in JavaScriptEngine.Evaluate() method.
                                    }
                                    return _____engineHelper.unwrapObject(jsObject);
                                 }");
            }

            // Every other member reaches the engine through this getter, except Reset and Dispose.
            // Those two use the field directly, so they never create an engine.
            return _v8Engine;
         }
      }

      /// <summary>
      /// Defines a global accessor property, so script can read Speed instead of
      /// Variables.getValue('Speed'). Assigning Speed = 3 calls Variables.setValue('Speed', 3). The
      /// property is configurable, so the delete in Reset can remove it.
      /// </summary>
      public void AddVariableDeclaration(string variableName)
      {
         // The doubled braces are literal braces for String.Format, and each {0} is replaced by
         // the variable name, both as the property key and inside the forwarded calls.
         string scriptCode = @"
                                         Object.defineProperty(this, '{0}', 
                                           {{
                                              get: function() 
                                              {{
                                                 return Variables.getValue('{0}');
                                              }},
                                              set: function(value) 
                                              {{
                                                 Variables.setValue('{0}', value);
                                              }},
                                              configurable: true,
                                              enumerable: true
                                            }});
                                        ";
         V8Engine.Execute(String.Format(scriptCode, variableName));
      }

      /// <summary>
      /// Assigns a script global by name. If AddVariableDeclaration defined an accessor for that
      /// name, the assignment runs its setter, which writes back through Variables.setValue.
      /// </summary>
      internal void SetVariableValue(string variableName, object variableValue)
      {
         // Null is written as a literal and skips the exchange field and the conversion.
         if (variableValue == null)
         {
            V8Engine.Execute(String.Format("{0} = null", variableName));
            return;
         }

         // Non-null values go through the exchange field and _____convertHostObjectToJsObject, so
         // arrays and DateTime values arrive as read-only JS arrays and Dates.
         _engineHelper.exchangeObject = variableValue;
         V8Engine.Execute(String.Format("{0} = _____convertHostObjectToJsObject(_____engineHelper.exchangeObject)", variableName));
      }

      /// <summary>
      /// Calls the script function directly through ClearScript's dynamic Script object.
      /// ClearScript marshals the argument and result, so no exchange field is involved.
      /// </summary>
      public object ConvertHostObjectToJsObject(object hostObject)
      {
         return V8Engine.Script._____convertHostObjectToJsObject(hostObject);
      }

      /// <summary>
      /// Same direct call for the reverse conversion; the engine is built first if needed.
      /// </summary>
      public object ConvertJsObjectToHostObject(object jsObject)
      {
         return V8Engine.Script._____convertJsObjectToHostObject(jsObject);
      }

      /// <summary>
      /// Cached per instance and taken from ClearScript's own Evaluate, not this class's, so
      /// neither conversion nor the Undefined check applies. Reset keeps the same engine, so the
      /// cached object stays valid across resets.
      /// </summary>
      public object JavaScriptUndefined
      {
         get
         {
            if (_javaScriptUndefined == null)
            {
               _javaScriptUndefined = V8Engine.Evaluate("undefined");
            }

            return _javaScriptUndefined;
         }
      }

      /// <summary>
      /// Returns true when the instance can be reused: either no engine exists yet, or every user
      /// global was kept or deleted. Returns false if a library was preloaded, or if any delete or
      /// script failure occurred. A false result may leave globals partly deleted.
      /// </summary>
      public bool Reset()
      {
         if (_v8Engine == null)
            return true;

         // Preload library must be removed by deletion of the engine object.
         if (_hasPreloadLibrary)
            return false;

         // Any script error or failed cast of the result is swallowed and reported as false.
         try
         {
            // Names starting with '_____', System, Global and builtins are kept, and every other
            // own property of the global object is deleted. every stops at the first delete that
            // returns false, such as for a non-configurable property, and then returns false.
            // Class declarations like Variables are lexical bindings, not global properties, so
            // they are not listed and remain.
            object retVal = _v8Engine.Evaluate(@"
                                                _____objectMappings.reset();

                                                Object.getOwnPropertyNames(this).every(function(propertyName)
                                                {
                                                   if (propertyName.startsWith('_____'))
                                                      return true;

                                                   if ((propertyName == 'System') || (propertyName == 'Global'))
                                                      return true;

                                                   if (_____engineHelper.isEngineBuiltinName(propertyName))
                                                      return true;

                                                   return eval('delete(' + propertyName +')');
                                                });
                                                ");
            // A fresh helper replaces the old one, dropping its exchangeObject and any other
            // state. Re-registering the name points script's _____engineHelper at the new helper.
            // Generated class constructors and Variables look that name up at call time, so they
            // use the new helper.
            if ((bool)retVal == true)
            {
               _engineHelper = new JavaScriptEngineHelper(this);
               _v8Engine.AddHostObject("_____engineHelper", _engineHelper);
               // A full collection reclaims the objects released by the deleted globals and the
               // emptied mapping tables.
               _v8Engine.CollectGarbage(true);
               return true;
            }
         }
         catch
         {
         }

         return false;
      }

      #region IDisposable

      /// <summary>
      /// Runs only when Dispose was not called. Exceptions are swallowed because an exception
      /// escaping a finalizer terminates the process.
      /// </summary>
      ~JavaScriptEngine()
      {
         try
         {
            Dispose(false);
         }
         catch
         {
         }
      }

      /// <summary>
      /// SuppressFinalize sits in finally, so even a Dispose that throws keeps the finalizer from
      /// running later.
      /// </summary>
      public void Dispose()
      {
         try
         {
            Dispose(true);
         }
         finally
         {
            GC.SuppressFinalize(this);
         }
      }

      /// <summary>
      /// Both paths release the V8 engine the same way. Nulling the field makes repeated calls do
      /// nothing, and a later V8Engine access would build a new engine.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if (_v8Engine != null)
         {
            _v8Engine.Dispose();
            _v8Engine = null;
         }
      }

      #endregion

      /// <summary>
      /// Every type returned by ScriptVisibleUtilities that has an exposed member or a
      /// script-visible constructor becomes a global JS class named after the type. Its static
      /// members forward to a host wrapper registered under '_____' plus the lower-camel-case type
      /// name. For a method exposed as 'start' with parameters a and b, the line 'static start(a,
      /// b) { return &lt;scriptVarName&gt;.start(a, b); };' is emitted.
      /// </summary>
      private void AddScriptVisibleTypes(V8ScriptEngine v8Engine)
      {
         foreach (Type type in ScriptVisibleUtilities.GetScriptVisibleTypes())
         {
            Type wrapperClass = ScriptVisibleUtilities.GetWrapperClassFor(type);

            // Script code calls this host object name, so it must match the name passed to
            // AddHostObject at the end of the loop.
            string scriptVarName = String.Format("_____{0}", SiObjectWrapper.ConvertToLowerCamelCase(type.Name));

            StringBuilder methodStrBuilder = new StringBuilder();
            // Inherited members are exposed as statics of the same class.
            const bool includeInherited = true;
            foreach (MemberInfo memberInfo in SiObjectWrapper.GetScriptVisibleMembers(type, wrapperClass, includeInherited))
            {
               string exposedName = ScriptVisibleUtilities.GetExposedName(memberInfo);
               // Members with no exposed name get no script stub.
               if (string.IsNullOrWhiteSpace(exposedName))
                  continue;

               if (memberInfo.MemberType == MemberTypes.Method)
               {
                  MethodInfo methodInfo = memberInfo as MethodInfo;

                  // Create args list
                  var argsStrBuilder = new StringBuilder();
                  // Only parameter names are used. The stub therefore forwards exactly that many
                  // positional arguments and drops any extra arguments the script passes.
                  foreach (var paramInfo in methodInfo.GetParameters())
                  {
                     if (argsStrBuilder.Length != 0)
                        argsStrBuilder.Append(", ");

                     argsStrBuilder.Append(paramInfo.Name);
                  }

                  // The indentation only formats the generated source. Each stub returns the
                  // wrapper's result as ClearScript marshals it, without the conversion helpers.
                  methodStrBuilder.Append("                                          ").AppendFormat("static {0}({1}) {{ return {2}.{0}({1}); }};", exposedName, argsStrBuilder.ToString(), scriptVarName).AppendLine();
               }
               else if (memberInfo.MemberType == MemberTypes.Property)
               {
                  PropertyInfo propertyInfo = memberInfo as PropertyInfo;
                  // A getter stub is emitted only for a script-visible get method. Without a
                  // setter stub, assigning the property is ignored in non-strict script and throws
                  // a TypeError in strict code.
                  if (SiObjectWrapper.HasScriptVisibleGetMethod(propertyInfo))
                  {
                     methodStrBuilder.Append("                                          ").AppendFormat("static get {0}() {{ return {1}.{0}; }};", exposedName, scriptVarName).AppendLine();
                  }

                  // A setter stub is emitted only for a script-visible set method and forwards the
                  // assigned value unconverted.
                  if (SiObjectWrapper.HasScriptVisibleSetMethod(propertyInfo))
                  {
                     methodStrBuilder.Append("                                          ").AppendFormat("static set {0}(value) {{ {1}.{0} = value; }};", exposedName, scriptVarName).AppendLine();
                  }
               }
            }

            // Only public instance constructors are examined, and one carrying
            // ScriptVisibleAttribute is enough. The generated constructor passes all arguments as
            // one converted array to createObject. Because a JS constructor that returns an object
            // makes new yield that object, new Type(...) yields whatever createObject returns.
            bool hasConstructor = type.GetConstructors().FirstOrDefault(info => info.GetCustomAttributes(typeof(ScriptVisibleAttribute), false).Any()) != null;

            // Types with no exposed member and no visible constructor get neither a class nor a
            // host object.
            if (methodStrBuilder.Length != 0 || hasConstructor)
            {
               string scriptCode;
               if (hasConstructor)
               {
                  scriptCode = @"
                                       class {0}
                                       {{
                                          constructor(...args)
                                          {{
                                             return _____engineHelper.createObject('{0}', _____convertJsObjectToHostObject(args));
                                          }}
                                           
                                          // Static methods and properties
{1}
                                       }}";
               }
               else
               {
                  // A type without a visible constructor gets a class that throws on new, the same
                  // pattern as Variables.
                  scriptCode = @"
                                       class {0}
                                       {{
                                          constructor()
                                          {{
                                             throw new TypeError('{0} is not a constructor');
                                          }}

                                          // Static methods and properties
{1}
                                       }}";
               }

               // {0} is the simple type name, so script uses the class without a namespace, and
               // {1} holds the accumulated static stubs.
               string addTypeCode = string.Format(scriptCode, type.Name, methodStrBuilder.ToString());
               _v8Engine.Execute(addTypeCode);

               // Sealing stops script from adding or removing static members of the class.
               // Existing static setters still work.
               _v8Engine.Execute(string.Format("Object.seal({0});", type.Name));

               // The wrapper class must have a constructor taking the Type and this engine;
               // otherwise CreateInstance throws and engine setup fails.
               _v8Engine.AddHostObject(scriptVarName, Activator.CreateInstance(wrapperClass, type, this));
            }
         }
      }

      /// <summary>
      /// Null until the first V8Engine access, and again after Dispose.
      /// </summary>
      private V8ScriptEngine _v8Engine;
      /// <summary>
      /// This is also the object script sees as _____engineHelper, and it is replaced on each
      /// successful Reset.
      /// </summary>
      private JavaScriptEngineHelper _engineHelper;
      /// <summary>
      /// Drives the every-fifth-evaluation garbage collection in Evaluate.
      /// </summary>
      private int _evaluateCount;
      /// <summary>
      /// Once set, Reset returns false for this instance for the rest of its life.
      /// </summary>
      private bool _hasPreloadLibrary;
      /// <summary>
      /// Guards only the one-time capture of _builtinNames, which all instances share.
      /// </summary>
      private static object _builtinNameLock = new object();
      /// <summary>
      /// Filled by the first engine created in the process and never refreshed afterwards.
      /// </summary>
      private static string[] _builtinNames;
      /// <summary>
      /// Filled on the first read of JavaScriptUndefined and kept after that.
      /// </summary>
      private object _javaScriptUndefined;
   }
}
