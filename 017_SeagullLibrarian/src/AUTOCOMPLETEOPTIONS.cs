using System;

namespace Seagull.Librarian
{
	/// <summary>
	/// Options of the shell auto-complete object (IAutoComplete2.SetOptions).
	/// </summary>
	[Flags]
	public enum AUTOCOMPLETEOPTIONS
	{
		ACO_UPDOWNKEYDROPSLIST = 0x20
	}

	/// <summary>
	/// Options of the shell namespace list source (IACList2.SetOptions).
	/// </summary>
	[Flags]
	public enum AUTOCOMPLETELISTOPTIONS
	{
		ACLO_FILESYSONLY = 0x10
	}
}
