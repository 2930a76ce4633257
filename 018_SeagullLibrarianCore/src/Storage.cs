using System.Xml.Serialization;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// Provides logic for accessing the Seagull Vault
	/// </summary>
	public static class Storage
	{

		#region Constants
		/// <summary>
		/// Raise this when the view settings format changes.
		/// </summary>
		public const int CurrentViewSettingsVersion = 2;
		#endregion
		#region Methods

		#region Registry Definition

		/// <summary>
		/// Various values for accessing the registry for library information.
		/// </summary>
		public static class Registry
		{
			/// <summary>
			/// The root of the library's registry entries.
			/// </summary>
			public static readonly string RootName = @"SOFTWARE\Seagull Scientific\" + Identity.Product.Name;
		}
		#endregion
		#endregion
	}
}
