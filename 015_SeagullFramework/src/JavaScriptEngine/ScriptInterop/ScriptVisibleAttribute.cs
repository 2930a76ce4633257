using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Seagull.Framework.JavaScriptEngine.ScriptInterop
{
	/// <summary>
	/// Marks a type, constructor, method or property as reachable from script. On a type,
	/// WrapperClass names the SiObjectWrapper subclass that exposes its instances.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor
		| AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	public class ScriptVisibleAttribute : Attribute
	{
		public ScriptVisibleAttribute()
		{
			WrapperClass = typeof(SiObjectWrapper);
			IsPropertyGetterVisible = true;
			IsPropertySetterVisible = true;
		}

		public ScriptVisibleAttribute(Type wrapperClass)
			: this()
		{
			WrapperClass = wrapperClass ?? typeof(SiObjectWrapper);
		}

		public Type WrapperClass { get; set; }
		public bool IsPropertyGetterVisible { get; set; }
		public bool IsPropertySetterVisible { get; set; }
	}

	/// <summary>
	/// Finds the script-visible types and the names their members take in script.
	/// </summary>
	public static class ScriptVisibleUtilities
	{
		/// <summary>
		/// Every type carrying ScriptVisibleAttribute in the assemblies loaded now.
		/// </summary>
		public static IEnumerable<Type> GetScriptVisibleTypes()
		{
			var types = new List<Type>();
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] assemblyTypes;
				try
				{
					assemblyTypes = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					assemblyTypes = ex.Types.Where(t => t != null).ToArray();
				}
				types.AddRange(assemblyTypes.Where(t => t.GetCustomAttributes(typeof(ScriptVisibleAttribute), false).Any()));
			}
			return types;
		}

		/// <summary>
		/// The wrapper class named by the type's attribute, else SiObjectWrapper.
		/// </summary>
		public static Type GetWrapperClassFor(this Type type)
		{
			var attribute = type.GetCustomAttributes(typeof(ScriptVisibleAttribute), false).FirstOrDefault() as ScriptVisibleAttribute;
			return attribute != null ? attribute.WrapperClass : typeof(SiObjectWrapper);
		}

		/// <summary>
		/// The name a script-visible member is called by in script (its own name, since the
		/// wrapper looks members up by that name); null for a member that is not script visible.
		/// </summary>
		public static string GetExposedName(this MemberInfo memberInfo)
		{
			if (memberInfo == null || !memberInfo.GetCustomAttributes(typeof(ScriptVisibleAttribute), false).Any())
				return null;
			return memberInfo.Name;
		}
	}
}
