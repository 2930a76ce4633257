using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

using Caliburn.Micro;

using Seagull.License.Properties;
using Seagull.Wpf;
using Seagull.Wpf.Mvvm.CaliburnUtilities;

namespace Seagull.License.Edition
{
    /// <summary>
    /// Dialog listing the licensed features a document and the administration console use, each with the
    /// edition it requires, and letting the user stop using the ones the licence lacks.
    /// </summary>
    public class EditionRequirementsViewModel : Screen
    {
        private ButtonType _clickedButton;

        public EditionRequirementsViewModel(bool isPrinting)
        {
            IsPrinting = isPrinting;
            Buttons = ButtonType.ContinueCancel;
            DisplayName = isPrinting ? Resources.EditionRequirements_PrintingEditionRequirementsDialogTitle
                                     : Resources.EditionRequirements_EditionRequirementsDialogTitle;
            DocumentFeatures = new List<FeatureInfo>();
            AdministrationConsoleFeatures = new List<FeatureInfo>();
        }

        public bool IsPrinting { get; private set; }

        public IntPtr ParentHWND { get; set; }

        public int EditionLevel { get; set; }

        public string EditionString { get; set; }

        public List<FeatureInfo> DocumentFeatures { get; set; }

        public List<FeatureInfo> AdministrationConsoleFeatures { get; set; }

        public ButtonType Buttons { get; set; }

        /// <summary>Bound to the "stop using them in this document" choice.</summary>
        public bool StopUsingUnlicensedDocumentFeatures { get; set; }

        /// <summary>Bound to the "stop using them in the administration console" choice.</summary>
        public bool StopUsingUnlicensedAdminConsoleFeatures { get; set; }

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
            TryCloseAsync(!(theButton == ButtonType.Cancel || theButton == ButtonType.No));
        }

        /// <summary>
        /// Shows the dialog (with <paramref name="viewModel"/> when given, else a new one) and returns the view
        /// model with the user's choices, or null when the user cancelled.
        /// </summary>
        public static EditionRequirementsViewModel ShowDialog(bool useInternalBootstrapper, IntPtr parentHWND,
            int editionLevel, string editionString, List<FeatureInfo> documentFeatures,
            List<FeatureInfo> administrationConsoleFeatures, ButtonType buttons, EditionRequirementsViewModel viewModel)
        {
            if (Application.Current != null)
            {
                BusyCursor.Wait();
            }

            BootStrapperManager.InitializeBootstrapper(useInternalBootstrapper,
                typeof(EditionRequirementsViewModel).Assembly.GetAssemblyName());

            var vm = viewModel ?? new EditionRequirementsViewModel(false);
            vm.ParentHWND = parentHWND;
            vm.EditionLevel = editionLevel;
            vm.EditionString = editionString;
            vm.DocumentFeatures = documentFeatures;
            vm.AdministrationConsoleFeatures = administrationConsoleFeatures;
            vm.Buttons = buttons;
            vm._clickedButton = buttons.HasFlag(ButtonType.Cancel) ? ButtonType.Cancel :
                                buttons.HasFlag(ButtonType.No) ? ButtonType.No : ButtonType.Close;

            IoC.Get<IWindowManager>().ShowDialog(vm);

            return (vm._clickedButton == ButtonType.Cancel || vm._clickedButton == ButtonType.No) ? null : vm;
        }
    }
}
