/*
 * Warns the user that a feature or program needs a higher edition, and returns the button the user
 * chose through the inherited instance ShowDialog. One overload builds the view model from a
 * feature id and fills the name, description, required edition and header from that feature's map
 * entry. The other shows a view model the caller has already filled. Both first show the wait
 * cursor when a WPF application exists, then register this assembly's view models with
 * BootStrapperManager, which must happen before the IoC lookup.
 */
using System;
using System.Windows;

using BtLicense;
using Caliburn.Micro;

using Seagull.License.Properties;
using Seagull.Wpf;
using Seagull.Wpf.Mvvm.CaliburnUtilities;

namespace Seagull.License.Edition
{
    /// <summary>
    /// Dialog telling the user that a feature or program needs a higher edition than the one licensed.
    /// </summary>
    public class UnlicensedFeatureWarningViewModel : ReprintEditionRequirementViewModel
    {
        public UnlicensedFeatureWarningViewModel()
        {
            // Header stays null unless the static ShowDialog finds the feature in the map and
            // formats one.
            Header = null;
        }

        public string Feature { get; set; }

        public string Description { get; set; }

        public string RequiredEdition { get; set; }

        /// <summary>The edition now licensed, as text.</summary>
        public string CurrentEdition { get; set; }

        /// <summary>Whether the link to the editions comparison is shown.</summary>
        public bool ShowHelp { get; set; }

        /// <summary>
        /// Shows the warning for one feature: its name, description and the edition its entry in the feature
        /// map requires.
        /// </summary>
        public static ButtonType ShowDialog(IntPtr parentHWND, FeatureId id, string editionString, string dialogTitle,
            ButtonType buttons, bool useInternalBootstrapper)
        {
            if (Application.Current != null)
            {
                BusyCursor.Wait();
            }

            BootStrapperManager.InitializeBootstrapper(useInternalBootstrapper,
                typeof(UnlicensedFeatureWarningViewModel).Assembly.GetAssemblyName());

            // Resolved through IoC rather than created with new. When IoC points at
            // BootStrapperManager's container, this type is registered per request, so each call
            // gets a fresh instance.
            var viewModel = IoC.Get<UnlicensedFeatureWarningViewModel>();
            if (viewModel == null)
            {
                // None tells the caller that no dialog was shown.
                return ButtonType.None;
            }

            viewModel.ParentHWND = parentHWND;
            viewModel.Buttons = buttons;
            viewModel.CurrentEdition = editionString;
            viewModel.ShowHelp = true;

            FeatureInfo info;
            // An unknown id leaves Feature, Description, RequiredEdition and Header unset, yet the
            // dialog is still shown.
            if (Licensing.LookupFeature(id, out info))
            {
                viewModel.Feature = info.Name;
                viewModel.Description = info.LongDescription;
                // The map stores the level as an int, and the cast turns it into the edition enum
                // to get its display text.
                viewModel.RequiredEdition = BarTenderLicenseInfo.GetEditionLevelString((BtEditionLevel)info.Level);
                viewModel.Header = string.Format(Resources.UnlicensedFeatureWarning_RequiresEditionOrBetter,
                                                 viewModel.Feature, viewModel.RequiredEdition);
            }

            // An explicit title wins; otherwise the inherited VisibleContinue chooses between the
            // two stock titles.
            viewModel.DisplayName = !string.IsNullOrEmpty(dialogTitle) ? dialogTitle :
                viewModel.VisibleContinue ? Resources.UnlicensedFeatureWarning_RequireHigherEditionTitle
                                          : Resources.UnlicensedFeatureWarning_AvailableHigherEditionTitle;

            return viewModel.ShowDialog();
        }

        /// <summary>Shows an already filled view model.</summary>
        public static ButtonType ShowDialog(UnlicensedFeatureWarningViewModel viewModel, bool showHelp)
        {
            if (Application.Current != null)
            {
                BusyCursor.Wait();
            }

            // Always false here, so IoC is redirected to the internal container only when the host
            // has no container of its own.
            BootStrapperManager.InitializeBootstrapper(false,
                typeof(UnlicensedFeatureWarningViewModel).Assembly.GetAssemblyName());

            viewModel.ShowHelp = showHelp;
            return viewModel.ShowDialog();
        }
    }
}
