/*
 * Maps a bool to the text "Success" or "Fail" for display.
 */
namespace TellaVio.Installer.Libs
{
	public static class BooleanSuccessExtension
	{
		public static string FormatSuccess(this bool myBool)
		{
			if (!myBool)
				return "Fail";
			return "Success";
		}
	}

}
