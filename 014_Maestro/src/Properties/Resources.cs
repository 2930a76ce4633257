/*
 * Gives typed access to the localized strings of the embedded Maestro.Properties.Resources
 * resources. Each static property looks up its key through one shared ResourceManager, in the
 * culture held by Culture.
 */
namespace Maestro.Properties
{
    /// <summary>
    /// The localized item type and category names read by InventoryUtility (Properties/Resources.resx).
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Internal constructor: code outside the assembly uses only the static members.
        /// </summary>
        internal Resources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Created on first use and then reused for every lookup.
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("Maestro.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// When this is null, lookups use the thread's current UI culture. A culture without its
        /// own entry falls back through its parent cultures to the neutral resources.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Returns null when the key is in none of the searched resource sets.
        /// </summary>
        public static string _Cards { get { return ResourceManager.GetString("_Cards", Culture); } }
        public static string _Cutter { get { return ResourceManager.GetString("_Cutter", Culture); } }
        public static string _Dye { get { return ResourceManager.GetString("_Dye", Culture); } }
        public static string _FontCard { get { return ResourceManager.GetString("_FontCard", Culture); } }
        public static string _Hardware { get { return ResourceManager.GetString("_Hardware", Culture); } }
        public static string _Ink { get { return ResourceManager.GetString("_Ink", Culture); } }
        public static string _Keyboard { get { return ResourceManager.GetString("_Keyboard", Culture); } }
        public static string _Labels { get { return ResourceManager.GetString("_Labels", Culture); } }
        public static string _Media { get { return ResourceManager.GetString("_Media", Culture); } }
        public static string _MemoryCard { get { return ResourceManager.GetString("_MemoryCard", Culture); } }
        public static string _Paper { get { return ResourceManager.GetString("_Paper", Culture); } }
        public static string _Pigment { get { return ResourceManager.GetString("_Pigment", Culture); } }
        public static string _PrintHead { get { return ResourceManager.GetString("_PrintHead", Culture); } }
        public static string _Rewinder { get { return ResourceManager.GetString("_Rewinder", Culture); } }
        public static string _Ribbon { get { return ResourceManager.GetString("_Ribbon", Culture); } }
        public static string _Stacker { get { return ResourceManager.GetString("_Stacker", Culture); } }
        public static string _Tags { get { return ResourceManager.GetString("_Tags", Culture); } }
        public static string _Toner { get { return ResourceManager.GetString("_Toner", Culture); } }
    }
}
