/*
 * Adapts a CLR object, or a Type for static access, to the dynamic binder so script code can read
 * and write properties and call methods marked ScriptVisible. Each dynamic operation resolves the
 * name first on the wrapper class and then on the wrapped object. It converts script arguments to
 * host values, invokes through reflection and converts results back through the engine. Wrapper
 * classes expose non-public members while other types expose public ones, and member listing,
 * lookup and accessor checks all apply this rule.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CSharp.RuntimeBinder;

namespace Seagull.Framework.JavaScriptEngine.ScriptInterop
{
	/// <summary>
	/// This class is designed to expose the Seagull object model to the JavaScript engine,
	/// so JavaScript code can access the .NET CLR code through the JavaScriptEngine.
	/// </summary>
	public class SiObjectWrapper : DynamicObject
	{
		/// <summary>
		/// The object wrapped by this instance
		/// </summary>
		internal object WrappedObject { get; private set; }
		internal JavaScriptEngine JavaScriptEngine { get; private set; }

		public SiObjectWrapper(object wrappedObject, JavaScriptEngine javaScriptEngine)
		{
			this.WrappedObject = wrappedObject;
			this.JavaScriptEngine = javaScriptEngine;
		}

		public override IEnumerable<string> GetDynamicMemberNames()
		{
			if (WrappedObject == null)
				return base.GetDynamicMemberNames();

			List<string> names = new List<string>(base.GetDynamicMemberNames());

			IEnumerable<MemberInfo> members;

			// When a Type is wrapped, only static members are listed and no toString entry is
			// added.
			if (WrappedObject is Type)
			{
				members = GetScriptVisibleMembers(WrappedObject as Type, this.GetType(), true);
			}
			else
			{
				members = GetScriptVisibleMembers(WrappedObject.GetType(), this.GetType(), false);	
			}

			foreach (MemberInfo info in members)
			{
				string dynamicMemberName = info.GetExposedName();
				// Names already given by the base class or an earlier member are skipped, so each
				// name appears once.
				if (names.Find(name => name == dynamicMemberName) == null)
				{
					names.Add(dynamicMemberName);
				}
			}

			// Add to String method
			if (!(WrappedObject is Type))
			{
				// ToString on the wrapper is public, but wrapper classes only expose non-public
				// members, so the scan never returns it; it is added by hand and
				// GetScriptVisibleMemberInfo resolves it through a special case.
				names.Add("toString");
			}

			return names;
		}

		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			result = null;

			if (WrappedObject == null || JavaScriptEngine == null)
				return false;

			try
			{
				string memberName = binder.Name;

				object instanceOfWrapperClass;
				// A name that resolves to a script-visible method is not handled as a get; false
				// is returned and calls go through TryInvokeMember.
				var methodInfo = GetScriptVisibleMemberInfo(memberName, BindingFlags.InvokeMethod, out instanceOfWrapperClass)
					as MethodInfo;

				// Method call
				if (methodInfo != null)
					return false;

				// Property
				var propertyInfo = GetScriptVisibleMemberInfo(memberName, BindingFlags.GetProperty, out instanceOfWrapperClass) 
					as PropertyInfo;

				// If the property does not exist of has a get method, returns undefined
				if (!HasScriptVisibleGetMethod(propertyInfo))
				{
					// A missing property, one without the attribute, or one whose getter is hidden
					// or at the wrong access level all read as undefined instead of failing.
					result = JavaScriptEngine.JavaScriptUndefined;
					return true;
				}

				// instanceOfWrapperClass is this wrapper or the wrapped object, whichever declares
				// the member; for a wrapped Type it is null, which reflection uses for static
				// access.
				result = ConvertToJsObject(propertyInfo.GetValue(instanceOfWrapperClass, null));

				return true;
			}
			catch (TargetInvocationException ex)
			{
				// A getter throwing NotImplementedException or NotSupportedException reads as
				// undefined; any other exception from inside the getter propagates, while
				// exceptions outside it make the get report false.
				if (ex.InnerException is NotImplementedException || ex.InnerException is NotSupportedException)
				{
					result = JavaScriptEngine.JavaScriptUndefined;
					return true;
				}
				else
				{
					throw;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override bool TrySetMember(SetMemberBinder binder, object value)
		{
			if (WrappedObject == null)
				return false;

			try
			{
				string memberName = binder.Name;

				object instanceOfWrapperClass;
				var propertyInfo = GetScriptVisibleMemberInfo(memberName, BindingFlags.SetProperty, out instanceOfWrapperClass) 
					as PropertyInfo;

				// With no visible setter the assignment is a silent no-op that still reports
				// success.
				if (!HasScriptVisibleSetMethod(propertyInfo))
					return true;

				value = ConvertToHostObjects(value);

				// Convert the value to a specific type to prevent failure on SetValue.
				try
				{
					// Values already of the property type pass unchanged; otherwise
					// Convert.ChangeType is tried, e.g. double 3.0 becomes int 3 for an int
					// property.
					if (!propertyInfo.PropertyType.IsInstanceOfType(value))
						value = Convert.ChangeType(value, propertyInfo.PropertyType);
				}

				catch
				{
					// Ignore and leave as-is if failed to convert
					return true;
				}

				propertyInfo.SetValue(instanceOfWrapperClass, value, null);
				return true;
			}
			catch (TargetInvocationException ex)
			{
				// Same exception rule as TryGetMember: these two kinds are swallowed and the set
				// counts as done.
				if (ex.InnerException is NotImplementedException || ex.InnerException is NotSupportedException)
					return true;
				else
					throw;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
		{
			result = null;

			if (WrappedObject == null || JavaScriptEngine == null)
				return false;
			
			try
			{
				string memberName = binder.Name;

				// converts the js objects to the host objects
				args = ConvertToHostObjects(args);

				object instanceOfWrapperClass;
				MethodInfo methodInfo = GetScriptVisibleMemberInfo(memberName, BindingFlags.InvokeMethod, out instanceOfWrapperClass)
					as MethodInfo;

				// The arguments are fitted to the first script-visible overload found, because the
				// lookup ignores argument count and types. Fitting pads, trims, applies declared
				// defaults and coerces each argument.
				FixMethodParameterMismatchInvokedFromJavaScript(methodInfo.GetParameters(), ref args, this.JavaScriptEngine);

				result = methodInfo.Invoke(instanceOfWrapperClass, args);

				// if the return value is void, return undefined
				if (methodInfo.ReturnType == typeof(void))
				{
					// Void methods give script undefined rather than null.
					result = JavaScriptEngine.JavaScriptUndefined;
				}
				else
				{
					// converts the host objects to JS objects
					result = ConvertToJsObject(result);
				}

				return true;
			}
			catch (TargetInvocationException ex)
			{
				if (ex.InnerException is NotImplementedException || ex.InnerException is NotSupportedException)
				{
					result = JavaScriptEngine.JavaScriptUndefined;
					return true;
				}
				else
				{
					throw;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The attribute lets the toString lookup accept this method.
		/// </summary>
		[ScriptVisible]
		public override string ToString()
		{
			// A wrapped Type falls back to the default object text of the wrapper rather than the
			// Type's own name.
			if (WrappedObject != null && !(WrappedObject is Type))
				return WrappedObject.ToString();

			return base.ToString();
		}






		/// <summary>
		/// Gets a all script-visible list of members of the specified type
		/// </summary>
		/// <param name="wrappedType">The type or base type</param>
		/// <param name="wrapperType">The script wrapper class type</param>
		/// <param name="staticMembers">Extracts the static members only, if set to true</param>
		/// <returns></returns>
		public static IEnumerable<MemberInfo> GetScriptVisibleMembers(
			Type wrappedType, 
			Type wrapperType, 
			bool staticMembers)
		{
			if (wrapperType == null)
				wrapperType = wrappedType.GetWrapperClassFor();

			List<MemberInfo> members = new List<MemberInfo>(20);

			if (staticMembers)
			{
				// Wrapped-type members are added before wrapper-class members, so on a name clash
				// below the wrapped type's member is kept, while GetScriptVisibleMemberInfo
				// searches the wrapper first.
				members.AddRange(wrappedType.GetMembers(
					GetRequiredMembersVisibility(wrappedType) | BindingFlags.Static
					| BindingFlags.GetProperty | BindingFlags.SetProperty | BindingFlags.InvokeMethod));

				members.AddRange(wrapperType.GetMembers(
					GetRequiredMembersVisibility(wrapperType) | BindingFlags.Static
					| BindingFlags.GetProperty | BindingFlags.SetProperty | BindingFlags.InvokeMethod));
			}
			else
			{
				members.AddRange(wrappedType.GetMembers(
					GetRequiredMembersVisibility(wrappedType) | BindingFlags.Instance
					| BindingFlags.GetProperty | BindingFlags.SetProperty | BindingFlags.InvokeMethod));

				members.AddRange(wrapperType.GetMembers(
					GetRequiredMembersVisibility(wrapperType) | BindingFlags.Instance
					| BindingFlags.GetProperty | BindingFlags.SetProperty | BindingFlags.InvokeMethod));
			}

			List<MemberInfo> required = new List<MemberInfo>(20);
			foreach (MemberInfo memberInfo in members)
			{
				// Constructors and unnamed members are dropped. A member is kept only if it
				// carries ScriptVisibleAttribute itself; the attribute on an overridden base
				// member is not inherited. Overloads collapse to the first member of each name.
				if (!string.IsNullOrWhiteSpace(memberInfo.Name)
					&& memberInfo.Name != ".ctor"
					&& memberInfo.GetCustomAttributes(typeof(ScriptVisibleAttribute), false).Any()
					&& required.Find(siMember => siMember.Name == memberInfo.Name) == null)
				{
					required.Add(memberInfo);
				}
			}

			return required;
		}

		public static void FixMethodParameterMismatchInvokedFromJavaScript(
			ParameterInfo[] expectedParameterInfos,
			ref object[] receivedParameters,
			JavaScriptEngine javaScriptEngine)
		{
			// Without an engine there is no undefined marker to pad with or compare against, so
			// the arguments stay as received.
			if (javaScriptEngine == null)
				return;

			// Match the number of parameters by padding or truncating the parameters
			if (expectedParameterInfos.Length != receivedParameters.Length)
			{
				// Truncate unnecessary parameter values
				object[] originalParameters = receivedParameters;
				// e.g. three expected parameters with one received give [a, undefined, undefined];
				// four received with two expected keep only the first two.
				receivedParameters = new object[expectedParameterInfos.Length];
				for (int i = 0; i < expectedParameterInfos.Length; i++)
				{
					if (originalParameters.Length > i)
					{
						receivedParameters[i] = originalParameters[i];
					}
					else
					{
						receivedParameters[i] = javaScriptEngine.JavaScriptUndefined;
					}
				}
			}

			// Convert missing values to the default value
			for (int i = expectedParameterInfos.Length - 1; i >= 0; i--)
			{
				// The walk goes backward and replaces undefined arguments with the declared
				// default. It stops at the first parameter with no default, whose DefaultValue is
				// DBNull.Value. e.g. f(int a, int b = 5) called with (1) becomes (1, 5).
				if (expectedParameterInfos[i].DefaultValue == DBNull.Value)
					break;

				if (receivedParameters[i] == javaScriptEngine.JavaScriptUndefined)
				{
					receivedParameters[i] = expectedParameterInfos[i].DefaultValue;
				}
			}

			// Attempt to change the parameter values to the desired type
			for (int i = 0; i < expectedParameterInfos.Length; i++)
			{
				try
				{
					Type type = expectedParameterInfos[i].ParameterType;
					// Arguments already of the parameter type, including defaults just filled in,
					// are left alone.
					if (type.IsInstanceOfType(receivedParameters[i]))
						continue;
					if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
					{
						// It is a nullable type.  Use the underlying type to change the value.
						Type undeflyingType = type.GetGenericArguments()[0];
						// For Nullable<T> the value is changed to T, which then boxes into the
						// nullable parameter.
						receivedParameters[i] = Convert.ChangeType(receivedParameters[i], undeflyingType);
					}
					else
					{
						receivedParameters[i] = Convert.ChangeType(receivedParameters[i], expectedParameterInfos[i].ParameterType);
					}
				}
				catch
				{
					// A value that cannot be converted becomes the parameter type's default: a
					// zero-initialized instance for value types, null otherwise.
					if (expectedParameterInfos[i].ParameterType.IsValueType)
					{
						receivedParameters[i] = Activator.CreateInstance(expectedParameterInfos[i].ParameterType);
					}
					else
					{	
						receivedParameters[i] = null;
					}
				}
			}
		}

		public static string ConvertToLowerCamelCase(string name)
		{
			// Only the first character changes, e.g. "GetName" becomes "getName"; null or
			// whitespace names come back unchanged.
			return ChangeFirstChar(name, c => char.ToLower(c));
		}

		public static bool HasScriptVisibleGetMethod(PropertyInfo propertyInfo)
		{
			if (propertyInfo == null)
				return false;

			// The attribute can hide the getter and setter separately, and the accessor must also
			// pass the access-level rule in CheckMethodVisibility.
			var scriptVisibleAttr = propertyInfo.GetCustomAttributes(typeof (ScriptVisibleAttribute), false).FirstOrDefault() as ScriptVisibleAttribute;

			if (scriptVisibleAttr == null || !scriptVisibleAttr.IsPropertyGetterVisible)
				return false;

			// GetAccessors(true) includes non-public accessors, which wrapper classes need because
			// their exposed members are non-public.
			foreach (var method in propertyInfo.GetAccessors(true))
			{
				if (method.Name.StartsWith("get_"))
					return CheckMethodVisibility(method);
			}

			return false;
		}

		public static bool HasScriptVisibleSetMethod(PropertyInfo propertyInfo)
		{
			if (propertyInfo == null)
				return false;

			var scriptVisibleAttr = propertyInfo.GetCustomAttributes(typeof(ScriptVisibleAttribute), false).FirstOrDefault() as ScriptVisibleAttribute;

			if (scriptVisibleAttr == null || !scriptVisibleAttr.IsPropertySetterVisible)
				return false;

			foreach (var method in propertyInfo.GetAccessors(true))
			{
				if (method.Name.StartsWith("set_"))
					return CheckMethodVisibility(method);
			}

			return false;
		}

		private MemberInfo GetScriptVisibleMemberInfo(
			string memberName, 
			BindingFlags bindingFlags,
			out object instance)
		{
			// Index 0 is the wrapper class and index 1 the wrapped type, so a visible member on
			// the wrapper wins over a same-named one on the wrapped object.
			Type[] searchTypes = new Type[2];
			object[] searchInstances = new object[2];

			searchTypes[0] = this.GetType();

			// Only the operation flags from the caller are kept; scope and visibility are added
			// per search.
			bindingFlags &= (BindingFlags.InvokeMethod | BindingFlags.GetProperty | BindingFlags.SetProperty);

			if (WrappedObject is Type)
			{
				bindingFlags |= BindingFlags.Static;

				// For a wrapped Type only static members of both types are searched and
				// searchInstances stay null, so the match is used statically.
				searchTypes[1] = WrappedObject as Type;
			}
			else
			{
				if (memberName == "toString" && bindingFlags.HasFlag(BindingFlags.InvokeMethod))
				{
					instance = this;

                    // Public ToString is fetched directly because the wrapper-class visibility
                    // rule would search only non-public members.
                    return this.GetType().GetMember("ToString", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod)[0];
				}

				bindingFlags |= BindingFlags.Instance;

				searchInstances[0] = this;

				if (WrappedObject != null)
				{
					searchTypes[1] = WrappedObject.GetType();
					searchInstances[1] = WrappedObject;
				}
			}

			for (int i = 0; i < searchTypes.Length; i++)
			{
				if (searchTypes[i] == null)
					continue;

				// Visibility is chosen per type: non-public for the wrapper class, public for the
				// wrapped type.
				MemberInfo[] memberInfos = searchTypes[i].GetMember(memberName, bindingFlags | GetRequiredMembersVisibility(searchTypes[i]));
				if (memberInfos != null)
				{
					foreach (MemberInfo memberInfo in memberInfos)
					{
						// The first member of this name carrying the attribute is returned,
						// whatever its parameters.
						if (memberInfo.GetCustomAttributes(typeof(ScriptVisibleAttribute), false).Any())
						{
							instance = searchInstances[i];
							return memberInfo;
						}
					}
				}
			}

			instance = null;
			return null;
		}

		/// <summary>
		/// For accessors declared on a wrapper class, protected or internal counts as visible and
		/// public or private does not; for other types only public accessors count.
		/// </summary>
		private static bool CheckMethodVisibility(MethodInfo methodInfo)
		{
			if (methodInfo == null)
				return false;

			// When the wrapper is a derived class of SiObjectWrapper,
			// It checks whether the member visibility is not public but any other.
			if (GetRequiredMembersVisibility(methodInfo.DeclaringType).HasFlag(BindingFlags.Public))
				return methodInfo.IsPublic;
			else
				return !methodInfo.IsPublic && !methodInfo.IsPrivate;
		}

		/// <summary>
		/// Gets the member visibility required for a member of the type to be invokable from script
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private static BindingFlags GetRequiredMembersVisibility(Type type)
		{
			// Covers SiObjectWrapper itself and any subclass, so public members of wrapper classes
			// are not found by the lookups using this.
			if (type == typeof (SiObjectWrapper) || type.IsSubclassOf(typeof (SiObjectWrapper)))
				return BindingFlags.NonPublic;
			else
				return BindingFlags.Public;
		}

		private object ConvertToJsObject(object hostObject)
		{
			// Values are coerced by VariableValueUtility first; without an engine the coerced
			// value is returned as is.
			hostObject = VariableValueUtility.CoerceToValidVariableValue(hostObject);
			
			if (this.JavaScriptEngine != null)
			{
				return JavaScriptEngine.ConvertHostObjectToJsObject(hostObject);
			}

			return hostObject;
		}

		private object ConvertToHostObjects(object jsObject)
		{
			if (jsObject == null || this.JavaScriptEngine == null)
				return jsObject;

			return JavaScriptEngine.ConvertJsObjectToHostObject(jsObject);
		}

		private object[] ConvertToHostObjects(object[] jsObjects)
		{
			if (jsObjects == null || JavaScriptEngine == null)
				return jsObjects;

			// A new array is built so the caller's array is not modified, and null entries stay
			// null without reaching the engine.
			object[] hostObjects = new object[jsObjects.Length];

			for (int i = 0; i < jsObjects.Length; i++)
			{
				if (jsObjects[i] == null)
				{
					hostObjects[i] = null;
				}
				else
				{
					hostObjects[i] = JavaScriptEngine.ConvertJsObjectToHostObject(jsObjects[i]);
				}
			}

			return hostObjects;
		}

		private static bool TryConvertToUpperCamelCase(string name, out string newName)
		{
			newName = ChangeFirstChar(name, c => char.ToUpper(c));
			// True only when the first character changed, e.g. "name" gives "Name" and true, while
			// "Name" gives false.
			return name != newName;
		}

		private static string ChangeFirstChar(string name, Func<char, char> getNewFirstChar)
		{
			if (string.IsNullOrWhiteSpace(name))
				return name;

			if (getNewFirstChar == null)
				return name;

			char[] chars = name.ToCharArray();

			char newFirstChar = getNewFirstChar(chars[0]);

			// When the character is already in the wanted case no new string is built.
			if (newFirstChar == chars[0])
			{
				return name;
			}
			
			StringBuilder sb = new StringBuilder();

			sb.Append(newFirstChar);
			if (chars.Length > 1)
			{
				sb.Append(chars, 1, chars.Length - 1);
			}
			
			return sb.ToString();
		}
	}
}
