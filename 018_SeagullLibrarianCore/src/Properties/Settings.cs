/*
 * Exposes the library's application-scoped configuration values as typed read-only properties,
 * each read through the base indexer by its setting name.
 */
using System.Diagnostics;

namespace Seagull.Librarian.Core.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		/// <summary>
		/// One shared instance wrapped by ApplicationSettingsBase.Synchronized so that concurrent
		/// access goes through the wrapper; Default always returns this same object.
		/// </summary>
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string DebugConnectionString
		{
			get
			{
				// When no value is configured, the attribute default applies; there is no setter
				// because the setting is application-scoped.
				return ((string)(this["DebugConnectionString"]));
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool ShowExceptionMessages
		{
			get
			{
				// The default "False" is converted to bool, so the cast succeeds even when the
				// configuration file omits this entry.
				return ((bool)(this["ShowExceptionMessages"]));
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool ValidateTransactions
		{
			get
			{
				return ((bool)(this["ValidateTransactions"]));
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string AutoSnapshotPath
		{
			get
			{
				return ((string)(this["AutoSnapshotPath"]));
			}
		}
	}
}
