/*
 * Opens a document in its registered editor and reports whether it was saved. The file's last
 * write time is read before launch, the editor is started with the shell "edit" verb and awaited,
 * and the time is read again. A changed time gives Success, an unchanged one NoChange, and any
 * exception or launch that returns no process gives Failure.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

#endregion

namespace Seagull.Framework.Utility
{
    public static class ShellUtility
    {
        public static EditDocumentResult EditDocument(IWin32Window parentWindow, string documentName)
        {
            try
            {
                var fileInfo = new FileInfo(documentName);
                var modifiedDate = fileInfo.LastWriteTime;

                // Process.Start returns null when no new process is started, such as when the file
                // is handed to an editor that is already running.
                var p = Process.Start(new ProcessStartInfo(documentName)
                {
                    UseShellExecute=true,
                    Verb = "edit",
                    ErrorDialog = true,
                    WindowStyle = ProcessWindowStyle.Normal,
                });

                if (p != null)
                {
                    p.WaitForExit();

                    // lets check and see if the file has been saved.
                    fileInfo.Refresh();
                    // Only the timestamp is compared, so a save that leaves the content the same
                    // still counts as Success.
                    if (modifiedDate != fileInfo.LastWriteTime)
                    {
                        return EditDocumentResult.Success;
                    }

                    return EditDocumentResult.NoChange;
                }
            }
            catch (Exception) { }

            return EditDocumentResult.Failure;
        }

        /// <summary>
        /// Runs the edit through ExternalEditorForm and returns the result that the form holds
        /// after DoEditDocument.
        /// </summary>
        public static EditDocumentResult EditDocumentWithWaitDialog(IWin32Window parentWindow, string documentName)
        {
            var dlg = new ExternalEditorForm();

            dlg.DoEditDocument(parentWindow, documentName);
            return dlg.EditDocumentResult;
        }

    }
}
