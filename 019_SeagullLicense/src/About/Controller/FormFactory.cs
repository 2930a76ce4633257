using System.Windows;
using Seagull.License.About.Presentation;
using Caliburn.Micro;

namespace Seagull.License.About.Controller
{
	/// <summary>
	/// This class is used to create different forms.
	/// </summary>
	public static class FormFactory
	{
		/// <summary>
		/// Create the instance of the specified form.
		/// </summary>
		/// <param name="formId">Specify the target form ID.</param>
		public static IControllerForm Create(FormIDs formId)
		{
			// Only About and Splash are mapped; any other id returns null, so callers must check
			// the result.
			switch (formId)
			{
				case FormIDs.About:
					return new AboutRtfForm();

				case FormIDs.Splash:
					return new SplashRtfForm();

				default:
					return null;
			}
		}
	}
}
