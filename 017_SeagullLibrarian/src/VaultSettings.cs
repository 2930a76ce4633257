using System;
using System.IO;
using System.Xml.Serialization;

namespace Seagull.Librarian
{
	/// <summary>
	/// The user's vault client choices, kept in VaultSettings.xml under the user's application data
	/// folder (Seagull\Librarian). A missing file gives the defaults.
	/// </summary>
	public class VaultSettings
	{
		public VaultSettings()
		{
			PromptForCheckIn = true;
		}

		/// <summary>
		/// Whether a Prompt submit asks between a new revision and a draft.
		/// </summary>
		public bool PromptForCheckIn { get; set; }

		/// <summary>
		/// Whether checking a file out asks first.
		/// </summary>
		public bool ConfirmOnCheckOut { get; set; }

		internal static string FilePath
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
					"Seagull", "Librarian", "VaultSettings.xml");
			}
		}

		public static VaultSettings Load()
		{
			if (!File.Exists(FilePath))
			{
				return new VaultSettings();
			}

			using (FileStream stream = File.OpenRead(FilePath))
			{
				return (VaultSettings)new XmlSerializer(typeof(VaultSettings)).Deserialize(stream);
			}
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			using (FileStream stream = File.Create(FilePath))
			{
				new XmlSerializer(typeof(VaultSettings)).Serialize(stream, this);
			}
		}
	}
}
