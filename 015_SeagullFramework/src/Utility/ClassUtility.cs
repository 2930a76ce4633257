/*
 * Helpers for copying and reflection. DeepClone copies an object graph through an in-memory binary
 * round trip. The other helpers find a public method or property by name on the object's runtime
 * type and use it. They throw ArgumentNullException for a null object and
 * InvalidOperationException when the name is not found; GetValue and SetValue are extension-method
 * wrappers over the property helpers.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using Seagull.Framework.Logging;


namespace Seagull.Framework.Utility
{
    public static class ClassUtility
    {
        public static T DeepClone<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                // Serialize throws if any object in the graph is not marked serializable.
                formatter.Serialize(ms, obj);
                // Rewinding is required so Deserialize reads from the start of what was just
                // written.
                ms.Position = 0;

                return (T) formatter.Deserialize(ms);
            }
        }

        public static object InvokeObjectMethod(object theObject, string methodName, params object[] args)
        {
            if (theObject == null)
            {
                throw new ArgumentNullException("theObject");
            }

            // The lookup is by name alone. An overloaded name makes GetMethod throw
            // AmbiguousMatchException, and args must match the method's parameters in number and
            // type.
            MethodInfo mi = theObject.GetType().GetMethod(methodName);
            if (mi == null)
            {
                throw new InvalidOperationException(string.Format("Cannot find method '{0}' in '{1}'", methodName, theObject.GetType().Name));
            }

            return mi.Invoke(theObject, args);

        }

        public static object InvokeObjectGetProperty(object theObject, string propertyName, params object[] index)
        {
            //Always worked (will throw exception when something wrong happen)
            if (theObject == null)
            {
                throw new ArgumentNullException("theObject");
            }

            PropertyInfo pi = theObject.GetType().GetProperty(propertyName);
            if (pi == null)
            {
                throw new InvalidOperationException(string.Format("Cannot find property '{0}' in '{1}'", propertyName, theObject.GetType().Name));
            }

            // With no index arguments, the params array is empty, which reads an ordinary
            // property. Index values are needed only for indexed properties.
            return pi.GetValue(theObject, index);
        }

        public static T GetValue<T>(this object theObject, string propertyName, params object[] index)
        {
            // The cast unboxes, so T must match the property's type exactly. Reading an int
            // property as long throws InvalidCastException.
            return (T)InvokeObjectGetProperty(theObject, propertyName, index);
        }

        public static void InvokeObjectSetProperty(object theObject, object value, string propertyName, params object[] index)
        {
            //Always worked (will throw exception when something wrong happen)
            if (theObject == null)
            {
                throw new ArgumentNullException("theObject");
            }

            PropertyInfo pi = theObject.GetType().GetProperty(propertyName);
            if (pi == null)
            {
                throw new InvalidOperationException(string.Format("Cannot find property '{0}' in '{1}'", propertyName, theObject.GetType().Name));
            }

            pi.SetValue(theObject, value, index);
        }

        public static void SetValue<T>(this object theObject, T value, string propertyName, params object[] index)
        {
            InvokeObjectSetProperty(theObject, value, propertyName, index);
        }
    }
}
