using System.Reflection;

namespace Seagull.Wpf
{
    public static class AssemblyExtensions
    {
        /// <summary>The simple name of the assembly, e.g. "Seagull.License".</summary>
        public static string GetAssemblyName(this Assembly assembly)
        {
            return assembly.GetName().Name;
        }
    }
}
