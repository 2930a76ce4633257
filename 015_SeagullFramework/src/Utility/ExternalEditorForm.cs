using System;
using Seagull.Framework.Utility;
using Seagull.Framework.Controls;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Modal form that launches an external editor and blocks until that editor exits.
    /// </summary>
    public partial class ExternalEditorForm : FrameworkForm
    {
        /// <summary>
        /// Creates an instance of the ExternalEditorForm.
        /// Use the ExternalEditorForm.DoEditDocument instance method to invoke the external editor and block until it exits.
        /// </summary>
        public ExternalEditorForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the value of EditDocumentResult.
        /// </summary>
        public EditDocumentResult EditDocumentResult { get; private set; }

        /// <summary>
        /// This instance method will start the external editor and block until editing is complete.
        /// </summary>
        /// <param name="parentWindow">Specifies the parent window of the modal form.</param>
        /// <param name="filePath">Specifies the file to open for editing.</param>
        public void DoEditDocument(System.Windows.Forms.IWin32Window parentWindow, string filePath)
        {
            _parentWindow = parentWindow;
            // The result is reset before the thread starts, so an edit still in progress reads as
            // NoChange.
            EditDocumentResult = EditDocumentResult.NoChange;
            // The editor runs on a worker thread so ShowDialog can keep the UI thread pumping
            // messages until the worker closes the form.
            _editThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(ThreadRun));
            _editThread.Start(filePath);

            // Blocks until thread finishes if called
            this.ShowDialog(parentWindow);
        }

        /// <summary>
        /// The work that the thread does here.
        /// Invokes the file editor
        /// </summary>
        public void ThreadRun(object parameter)
        {
            try
            {
                string filePath = parameter as string;

                EditDocumentResult editDocumentResult = Seagull.Framework.Utility.ShellUtility.EditDocument(_parentWindow, filePath);

                // The lock orders this with the Load handler, so a result set before the window
                // has a handle is seen when Load runs.
                lock (_syncObject)
                {
                    EditDocumentResult = editDocumentResult;
                    _editFinished = true;

                    // BeginInvoke needs a handle and runs Close on the UI thread. Close ends the
                    // ShowDialog in DoEditDocument.
                    if (this.IsHandleCreated)
                        this.BeginInvoke(new System.Windows.Forms.MethodInvoker(this.Close));   // Invokes Close method 
                }
            }
            catch (Exception)
            {
                // Don't care
            }
        }

        private void ExternalEditorForm_Load(object sender, EventArgs e)
        {
            lock (_syncObject)
            {
                // A result reported before the handle existed could not be closed by the worker
                // thread, so it is closed here.
                if (_editFinished)
                    this.Close();
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception)
            {
                // Don't care
            }
        }

        private System.Windows.Forms.IWin32Window _parentWindow;

        private System.Threading.Thread _editThread;

        private object _syncObject = new object();

        private bool _editFinished;
    }
}
