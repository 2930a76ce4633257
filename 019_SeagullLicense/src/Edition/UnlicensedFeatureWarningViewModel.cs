using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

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
    public class UnlicensedFeatureWarningViewModel : Screen
    {
        private const string UpgradeHyperLinkUrl = "https://www.labelvendor.example/buy/";
        private const string AllFeaturesHyperLinkUrl = "https://www.labelvendor.example/compare-editions/";
        private ButtonType _clickedButton;

        public UnlicensedFeatureWarningViewModel()
        {
            Buttons = ButtonType.ContinueCancel;
            DisplayName = Resources.UnlicensedFeatureWarning_RequireHigherEditionTitle;
            _clickedButton = ButtonType.None;
        }

        public IntPtr ParentHWND { get; set; }

        public string Header { get; set; }

        public string Feature { get; set; }

        public string Description { get; set; }

        public string RequiredEdition { get; set; }

        /// <summary>The edition now licensed, as text.</summary>
        public string CurrentEdition { get; set; }

        public string AdditionalMessage { get; set; }

        /// <summary>Whether the link to the editions comparison is shown.</summary>
        public bool ShowHelp { get; set; }

        public ButtonType Buttons { get; set; }

        public bool VisibleClose { get { return Buttons.HasFlag(ButtonType.Close); } }

        public bool VisibleContinue { get { return Buttons.HasFlag(ButtonType.Continue); } }

        public bool VisibleCancel { get { return Buttons.HasFlag(ButtonType.Cancel); } }

        public bool VisibleYes { get { return Buttons.HasFlag(ButtonType.Yes); } }

        public bool VisibleNo { get { return Buttons.HasFlag(ButtonType.No); } }

        public bool VisibleRunActivationWizard
        {
            get { return Buttons.HasFlag(ButtonType.RunAivationWizard) && Seagull.Framework.AppManager.ApplicationName.IsInstalled(@"ActivationWizard.exe"); }
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            if (ParentHWND == IntPtr.Zero)
            {
                ParentHWND = Process.GetCurrentProcess().MainWindowHandle;
            }

            new WindowInteropHelper(view as Window).Owner = ParentHWND;
        }

        public void OnButtonClick(ButtonType theButton)
        {
            _clickedButton = theButton;
            switch (theButton)
            {
                case ButtonType.Close:
                case ButtonType.Continue:
                case ButtonType.Yes:
                case ButtonType.RunAivationWizard:
                    TryCloseAsync(true);
                    break;

                default:
                    TryCloseAsync(false);
                    break;
            }
        }

        public void OnOpenHyperLink()
        {
            Process.Start(new ProcessStartInfo(UpgradeHyperLinkUrl));
        }

        public void OnOpenAllFeatureHyperLink()
        {
            Process.Start(new ProcessStartInfo(AllFeaturesHyperLinkUrl));
        }

        private ButtonType ShowDialog()
        {
            // Closing the window without a button gives the dismissive choice on offer.
            _clickedButton = Buttons.HasFlag(ButtonType.Cancel) ? ButtonType.Cancel :
                        Buttons.HasFlag(ButtonType.No) ? ButtonType.No : ButtonType.Close;

            AdditionalMessage = Buttons.HasFlag(ButtonType.Continue) ? Resources.UnlicensedFeatureWarning_Message : string.Empty;

            IoC.Get<IWindowManager>().ShowDialog(this);

            return _clickedButton;
        }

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

            var viewModel = IoC.Get<UnlicensedFeatureWarningViewModel>();
            if (viewModel == null)
            {
                return ButtonType.None;
            }

            viewModel.ParentHWND = parentHWND;
            viewModel.Buttons = buttons;
            viewModel.CurrentEdition = editionString;
            viewModel.ShowHelp = true;

            FeatureInfo info;
            if (Licensing.LookupFeature(id, out info))
            {
                viewModel.Feature = info.Name;
                viewModel.Description = info.LongDescription;
                viewModel.RequiredEdition = BarTenderLicenseInfo.GetEditionLevelString((BtEditionLevel)info.Level);
                viewModel.Header = string.Format(Resources.UnlicensedFeatureWarning_RequiresEditionOrBetter,
                                                 viewModel.Feature, viewModel.RequiredEdition);
            }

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

            BootStrapperManager.InitializeBootstrapper(false,
                typeof(UnlicensedFeatureWarningViewModel).Assembly.GetAssemblyName());

            viewModel.ShowHelp = showHelp;
            return viewModel.ShowDialog();
        }
    }
}
