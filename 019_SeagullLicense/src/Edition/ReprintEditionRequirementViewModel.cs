/*
 * Runs a modal WPF dialog, built on a Caliburn.Micro screen, telling the user that reprinting
 * needs a higher edition, with a button set chosen by the caller. The static ShowDialog overloads
 * start the bootstrapper, get and set up a view model, and call the instance ShowDialog. That
 * method presets a default result, picks the extra message and shows the window through the window
 * manager. OnButtonClick records the button that was clicked and closes the window, so ShowDialog
 * returns that button.
 */
using System;
using System.Windows;
using System.Windows.Interop;

using System.Diagnostics;

using Caliburn.Micro;

using Seagull.License.Properties;
using Seagull.Wpf;
using Seagull.Wpf.Mvvm.CaliburnUtilities;
using Seagull.Framework;

namespace Seagull.License.Edition
{ 
    public class ReprintEditionRequirementViewModel : Screen
    {
        /// <summary>
        /// Opened by OnOpenHyperLink and OnOpenAllFeatureHyperLink through Process.Start.
        /// </summary>
        private const string UpgradeHyperLinkUrl = "https://www.labelvendor.example/buy/";
        private const string AllFeaturesHyperLinkUrl = "https://www.labelvendor.example/compare-editions/";
        /// <summary>
        /// The result of ShowDialog. It is preset there so that closing the window without a button
        /// still gives a defined value.
        /// </summary>
        private ButtonType _clickedButton;

        public ReprintEditionRequirementViewModel()
        {
            Buttons = ButtonType.ContinueCancel;
            DisplayName = Resources.UnlicensedFeatureWarning_RequireHigherEditionTitle;
            _clickedButton = ButtonType.None;

            // Reading OemData.Instance here triggers its one-time setup if nothing has used it
            // yet.
            Header = string.Format(Resources.ReprintEditionRequiremenetDescription,
                    OemData.Instance.ApplicationName, Resources.BtEdition_Automation);

        }

        public IntPtr ParentHWND { get; set; }

        public string Header { get; set; }

        public string AdditionalMessage { get; set; }

        /// <summary>
        /// Each Visible property reports whether its flag is set in Buttons.
        /// </summary>
        public bool VisibleClose
        {
            get { return Buttons.HasFlag(ButtonType.Close);}
        }

        public bool VisibleContinue
        {
            get { return Buttons.HasFlag(ButtonType.Continue); }
        }

        public bool VisibleCancel
        {
            get { return Buttons.HasFlag(ButtonType.Cancel); }
        }

        public bool VisibleYes
        {
            get { return Buttons.HasFlag(ButtonType.Yes); }
        }

        public bool VisibleNo
        {
            get { return Buttons.HasFlag(ButtonType.No); }
        }

        public bool VisibleRunActivationWizard
        {
            // The activation wizard button also needs ActivationWizard.exe to be reported as
            // installed.
            get { return Buttons.HasFlag(ButtonType.RunAivationWizard) && Seagull.Framework.AppManager.ApplicationName.IsInstalled(@"ActivationWizard.exe"); }
        }

        public ButtonType Buttons { get; set; }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // With no parent given, falls back to the main window handle of the current process.
            if (ParentHWND == IntPtr.Zero)
            {
                ParentHWND = Process.GetCurrentProcess().MainWindowHandle;
            }

            // The view must be a Window, since WindowInteropHelper does not accept null.
            WindowInteropHelper x = new WindowInteropHelper(view as Window);
            x.Owner = ParentHWND;
        }

        public void OnButtonClick(ButtonType theButton)
        {
            _clickedButton = theButton;
            // Close, Continue, Yes and RunAivationWizard close the dialog with true; any other
            // button closes it with false.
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

        protected ButtonType ShowDialog()
        {
            // Default result: Cancel if present, otherwise No, otherwise Close; for example,
            // ContinueCancel gives Cancel.
            _clickedButton = Buttons.HasFlag(ButtonType.Cancel) ? ButtonType.Cancel :
                        Buttons.HasFlag(ButtonType.No) ? ButtonType.No : ButtonType.Close;

            // The extra message only appears when a Continue button is offered.
            AdditionalMessage = Buttons.HasFlag(ButtonType.Continue) ? Resources.UnlicensedFeatureWarning_Message : string.Empty; ;

            IoC.Get<IWindowManager>().ShowDialog(this);

            // Holds the button recorded by OnButtonClick during the dialog, or the preset default.
            return _clickedButton;
        }

        public static ButtonType ShowDialog(IntPtr parentHWND, string dialogTitle, ButtonType buttons, bool useInternalBootstrapper)
        {
            // The busy cursor is only shown when a WPF Application exists.
            if (Application.Current != null)
            {
                BusyCursor.Wait();
            }

            BootStrapperManager.InitializeBootstrapper( useInternalBootstrapper,
                typeof (ReprintEditionRequirementViewModel).Assembly.GetAssemblyName());

            var viewModel = IoC.Get<ReprintEditionRequirementViewModel>();
            if (viewModel == null)
            {
                // None signals that the container gave no view model.
                return ButtonType.None;
            }

            viewModel.ParentHWND = parentHWND;
            viewModel.Buttons = buttons;

            // A given title wins; otherwise the title depends on whether Continue is offered.
            if (!string.IsNullOrEmpty(dialogTitle))
            {
                viewModel.DisplayName = dialogTitle;
            }
            else
            {
                if (viewModel.VisibleContinue)
                {
                    viewModel.DisplayName = Resources.UnlicensedFeatureWarning_RequireHigherEditionTitle;
                  
                }
                else
                {
                    viewModel.DisplayName = Resources.UnlicensedFeatureWarning_AvailableHigherEditionTitle;
                }
            }

            return viewModel.ShowDialog();
        }

        /// <summary>
        /// Uses the caller's view model as it is, including its Buttons and DisplayName, and always
        /// shows the busy cursor.
        /// </summary>
        public static ButtonType ShowDialog(ReprintEditionRequirementViewModel viewModel, bool useInternalBootstrapper)
        {
            BusyCursor.Wait();

            BootStrapperManager.InitializeBootstrapper( useInternalBootstrapper,
                typeof (ReprintEditionRequirementViewModel).Assembly.GetAssemblyName());

            return viewModel.ShowDialog();
        }
    }
}
