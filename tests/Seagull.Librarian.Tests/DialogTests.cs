/*
 * Drives the Librarian's open, save and folder dialogs end to end, and also checks the add-files
 * permission. LibrarianFixture is shared by every test in the "librarian" collection. It starts
 * one STA thread running a WinForms message loop, creates a temporary folder holding a.btw, b.txt
 * and sub, and hosts a SecuritySettings service on port 5153. WithDialog posts a modal dialog call
 * to that thread and starts a 100 ms timer there, which runs the test's steps one by one, each
 * once its condition is true, so the steps act while the dialog's own loop is running. The test
 * thread waits up to 60 seconds for the dialog to return, then rethrows any error it raised.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Seagull.Librarian;
using Seagull.Librarian.LocationSetup;
using Seagull.Services.SecuritySettings.Client;
using Seagull.Services.SecuritySettings.Contracts;
using SecuritySettingsService;
using Xunit;
using Timer = System.Windows.Forms.Timer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seagull.Librarian.Tests
{
    /// <summary>
    /// A folder with two files and a subfolder; the security stand-in on 127.0.0.1:5153 (App.config)
    /// where every user may run the vault but not edit its files; Explorer's hidden-files choice.
    /// </summary>
    public class LibrarianFixture : IDisposable
    {
        /// <summary>
        /// A unique name, so leftovers from another run do not collide with this one; Dispose
        /// deletes it with everything under it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "librarian-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// GetTempFileName creates an empty file at once; the constructor then overwrites it with
        /// the security rules.
        /// </summary>
        private readonly string _security = Path.GetTempFileName();
        private readonly ServiceHost _host;
        private readonly Control _ui;

        public LibrarianFixture()
        {
            // One STA thread with a message loop runs every dialog, as in a WinForms program
            // (Mono posts BackgroundWorker completions to the first thread that ran WinForms).
            ManualResetEvent ready = new ManualResetEvent(false);
            // Assigned on the new thread and read here only after ready is set, so the read sees
            // the created control.
            Control ui = null;
            Thread thread = new Thread(() =>
            {
                ui = new Control();
                // CreateControl makes the window handle exist on this thread, which BeginInvoke
                // needs, so work posted through this control runs here.
                ui.CreateControl();
                ready.Set();
                // Blocks running the message loop until Dispose posts Application.ExitThread.
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            // As a background thread it cannot keep the test process alive if the loop never
            // exits.
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            _ui = ui;

            Directory.CreateDirectory(Path.Combine(Folder, "sub"));
            File.WriteAllText(Path.Combine(Folder, "a.btw"), "a");
            File.WriteAllText(Path.Combine(Folder, "b.txt"), "b");
            // Hidden set to 2 in the current user's Explorer settings tells Explorer not to show
            // hidden files.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced"))
                key.SetValue("Hidden", 2);
            // Any account gets Librarian_Run, and every path gives every account only the Open
            // right.
            File.WriteAllText(_security, @"<Security Mode=""Normal"" Enabled=""true"" AllowLoginOverride=""false"" SystemDatabaseConfigured=""true"">
  <Account Name=""*"" Allow=""Librarian_Run"" />
  <Path Path=""*"" Account=""*"" Rights=""Open"" />
</Security>");
            // Hosting starts before UseNoSddl runs, for the reason given above that method.
            _host = SecuritySettingsService.Program.Start(new SecuritySettingsStandIn(_security), 5153);
            UseNoSddl();
        }

        // Apart, so SecurityContext (which asks the service when it starts) starts after the service.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UseNoSddl()
        {
            // Replaces the SDDL handler with one that ignores its queries.
            SecurityContext.SDDL = queries => { };
        }

        /// <summary>
        /// Runs work on the dialogs' thread.
        /// </summary>
        public IAsyncResult OnUiThread(Action work)
        {
            // Returns at once; callers wait on the result's AsyncWaitHandle to learn when the work
            // has finished.
            return _ui.BeginInvoke(work);
        }

        public void Dispose()
        {
            // ExitThread has to run on the UI thread to end the loop that Application.Run started
            // there; BeginInvoke queues it without waiting.
            _ui.BeginInvoke(new Action(Application.ExitThread));
            _host.Close();
            Directory.Delete(Folder, true);
            File.Delete(_security);
        }
    }

    /// <summary>
    /// Ties DialogTests to one shared LibrarianFixture, which is created before the first test of
    /// the collection and disposed after the last.
    /// </summary>
    [CollectionDefinition("librarian")]
    public class LibrarianCollection : ICollectionFixture<LibrarianFixture>
    {
    }

    [Collection("librarian")]
    public class DialogTests
    {
        private readonly LibrarianFixture _f;

        public DialogTests(LibrarianFixture fixture)
        {
            _f = fixture;
        }

        /// <summary>
        /// Runs a dialog on the fixture's UI thread, with steps that a timer runs in turn on that
        /// thread, each once its condition holds.
        /// </summary>
        private T WithDialog<T>(Func<T> show, params Tuple<Func<bool>, Action>[] steps)
        {
            T result = default(T);
            Exception error = null;
            IAsyncResult run = _f.OnUiThread(() =>
            {
                int step = 0;
                // Created on the UI thread, so Tick fires there, inside the modal loop that show()
                // starts.
                Timer timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // The step index advances only after a step whose condition holds has run, so
                    // each step runs once and in order; once all have run, ticks do nothing.
                    if (step < steps.Length && steps[step].Item1())
                        steps[step++].Item2();
                };
                timer.Start();
                // Errors are caught here so that they reach the test thread rather than the UI
                // thread's loop; finally disposes the timer so no step outlives this dialog.
                try { result = show(); }
                catch (Exception ex) { error = ex; }
                finally { timer.Dispose(); }
            });
            // If a step's condition never holds, the dialog stays open and this assertion fails
            // after 60 seconds.
            Assert.True(run.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60)), "the dialog did not close");
            if (error != null) throw new Exception("dialog failed", error);
            return result;
        }

        private static Tuple<Func<bool>, Action> When(Func<bool> condition, Action action)
        {
            return Tuple.Create(condition, action);
        }

        /// <summary>
        /// The first visible open form other than dialog, such as an overwrite prompt; null when
        /// there is none.
        /// </summary>
        private static Form OtherForm(Form dialog)
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != dialog && f.Visible);
        }

        private static T Field<T>(object owner, string name)
        {
            // Reads a private instance field by name; if the field is renamed, GetField returns
            // null and this throws.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// No other window open and no typed name still being checked.
        /// </summary>
        private static bool DialogIdle()
        {
            FileDialogForm form = FileDialogForm.Instance;
            return OtherForm(form) == null &&
                Field<System.Collections.Generic.List<System.ComponentModel.BackgroundWorker>>(form, "_verifyDirectoryOrFileWorkers").All(w => !w.IsBusy);
        }

        private bool DialogAtFolder()
        {
            FileDialogForm form = FileDialogForm.Instance;
            // True once the dialog is shown and has navigated to the fixture folder, the point at
            // which typing a name is meaningful.
            return form != null && form.Visible && form.SelectedDirectory == _f.Folder;
        }

        [Fact]
        public void Open_NameTypedInTheOpenedFolderIsPicked()
        {
            FileDialog dialog = new FileDialog { InitialDirectory = _f.Folder, FileView = FileDialog.ViewType.Detail };
            LogicNP.FileViewControl.ViewStyles style = LogicNP.FileViewControl.ViewStyles.LargeIcons;
            DialogResult result = WithDialog(() => dialog.Open(),
                When(DialogAtFolder, () =>
                {
                    // Read inside the step on the UI thread while the dialog is open; FileDialog's
                    // Detail view is expected to show as the list's Details style.
                    style = FileDialogForm.Instance.VaultListView.FileListView.ViewStyle;
                    FileDialogForm.Instance.GetFileName("b.txt");
                }));

            Assert.Equal(LogicNP.FileViewControl.ViewStyles.Details, style);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(Path.Combine(_f.Folder, "b.txt"), dialog.FileName);
        }

        [Fact]
        public void Save_OverExistingFile_NoKeepsTheDialogOpen_YesTakesTheFile()
        {
            // OverwritePrompt makes choosing the existing b.txt ask for confirmation.
            FileDialog dialog = new FileDialog { InitialDirectory = _f.Folder, OverwritePrompt = true };
            int prompts = 0;
            bool openAfterNo = false;
            // The steps type b.txt, answer No to the first prompt, then wait until no prompt is
            // open and no name check is running before recording that the dialog is still visible
            // and typing b.txt again, and finally answer Yes to the second prompt, which closes
            // the dialog with OK.
            DialogResult result = WithDialog(() => dialog.Save(),
                When(DialogAtFolder, () => FileDialogForm.Instance.GetFileName("b.txt")),
                When(() => OtherForm(FileDialogForm.Instance) != null, () => { prompts++; OtherForm(FileDialogForm.Instance).DialogResult = DialogResult.No; }),
                When(DialogIdle, () => { openAfterNo = FileDialogForm.Instance.Visible; FileDialogForm.Instance.GetFileName("b.txt"); }),
                When(() => OtherForm(FileDialogForm.Instance) != null, () => { prompts++; OtherForm(FileDialogForm.Instance).DialogResult = DialogResult.Yes; }));

            Assert.Equal(2, prompts);
            Assert.True(openAfterNo);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(Path.Combine(_f.Folder, "b.txt"), dialog.FileName);
        }

        [Fact]
        public void FolderBrowser_TypedFolderIsPicked()
        {
            string sub = Path.Combine(_f.Folder, "sub");
            string chosen = null;
            // Looked up among the open forms on each call, because the browser exists only while
            // SelectLocation is showing it.
            Func<Form> browser = () => Application.OpenForms.OfType<FolderBrowserDialog>().FirstOrDefault(f => f.Visible);
            bool picked = WithDialog(() => new FolderStrategy("Pick a folder", false).SelectLocation(_f.Folder, null, out chosen),
                When(() => browser() != null, () =>
                {
                    // Fills the browser's private path box and clicks its select button, as a user
                    // would.
                    Field<TextBox>(browser(), "pathTextBox").Text = sub;
                    Field<Button>(browser(), "selectButton").PerformClick();
                }));

            Assert.True(picked);
            Assert.Equal(sub, chosen);
        }

        /// <summary>
        /// Records the permission passed to OnPermissionDenied instead of reporting it, so the test
        /// can check what was denied.
        /// </summary>
        private class DenialRecorder : RepositoryClientSupport
        {
            public SecurityPermission? Denied;

            public override void OnPermissionDenied(SecurityPermission permission)
            {
                Denied = permission;
            }
        }

        [Fact]
        public void AddingFiles_WithoutEditPermission_IsRefusedAndReported()
        {
            DenialRecorder support = new DenialRecorder();

            // With false as the second argument the check succeeds and reports nothing; with true
            // it fails and reports VaultFileEdit through OnPermissionDenied.
            Assert.True(support.HasPermissionToAddFiles(null, false, IntPtr.Zero));
            Assert.Null(support.Denied);
            Assert.False(support.HasPermissionToAddFiles(null, true, IntPtr.Zero));
            Assert.Equal(SecurityPermission.VaultFileEdit, support.Denied);
        }
    }
}
