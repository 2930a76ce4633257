/*
 * Static helpers that turn exceptions into message boxes and offer the database wizard when the
 * system database is missing or on the wrong schema version. HandleException sends schema errors
 * to HandleDbSchemaException and unconfigured-database errors to the wizard prompt. Everything
 * else goes through GetExceptionMessage. Every message box goes through the five-argument
 * ShowMessage.
 */
using System;
using System.Windows.Forms;
using Seagull.Framework.Utility;
using Seagull.Services.SecuritySettings.Client;
using Seagull.BtSystem.Support;
using Seagull.Librarian.Core;

namespace Seagull.Librarian {
  public class Support {

    public static bool HandleException(System.Exception ex) {
      return HandleException(ex, String.Empty);
    }

    /// <summary>
    /// Order matters: schema errors come first, then the DbNotConfigured and DataBaseAccessError
    /// vault codes, then a general message. DataBaseAccessError reaches the wizard prompt only when
    /// SystemDatabaseConfigured is false; otherwise it falls through and shows dbConnectFailed.
    /// </summary>
    public static bool HandleException(System.Exception ex, string messageBoxTitle) {

      if (ex is DbSchemaVersionException)
        return HandleDbSchemaException((DbSchemaVersionException) ex);

      VaultException VaultEx = ex as VaultException;
      if (VaultEx != null) {
        if (VaultEx.ExceptionCode == VaultException.Code.DbNotConfigured) {
          HandleDbNotConfigured();
          return true;

        }
        else if (VaultEx.ExceptionCode == VaultException.Code.DataBaseAccessError) {
          if (!SecurityManager.Instance.SystemDatabaseConfigured()) {
            HandleDbNotConfigured();
            return true;
          }
        }
      }

      string exMessage = GetExceptionMessage(ex);
      // Returns false only when the chosen text is empty, such as a VaultException with code
      // DirectoryNotFound and an empty Message; nothing is shown then.
      if (String.IsNullOrEmpty(exMessage))
        return false;

      ShowMessage(exMessage, messageBoxTitle, MessageBoxIcon.Error);
      return true;
    }

    public static void ShowMessage(string message, MessageBoxIcon icon) {
      ShowMessage(message, string.Empty, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1);
    }

    public static void ShowMessage(string message, string title, MessageBoxIcon icon)  {
      ShowMessage(message, title, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1);
    }

    public static DialogResult ShowMessage(string message, MessageBoxButtons buttons,
      MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) {
      return ShowMessage(message, string.Empty, buttons, icon, defaultButton);
    }

    /// <summary>
    /// All other overloads end here. The box is owned by the first open form when there is one, and
    /// the caption is the product name unless a non-empty title is given.
    /// </summary>
    public static DialogResult ShowMessage(string message, string title, MessageBoxButtons buttons,
      MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) {
      System.Windows.Forms.Form dialogOwner = null;
      if (System.Windows.Forms.Application.OpenForms.Count != 0)
        dialogOwner = System.Windows.Forms.Application.OpenForms[0];

      string caption = Seagull.Librarian.Core.Identity.Product.Name;
      if (!String.IsNullOrEmpty(title))
        caption = title;

      return MessageBox.Show(dialogOwner, message, caption, buttons, icon, defaultButton);
    }

    /// <summary>
    /// A null state counts as unpublished.
    /// </summary>
    public static bool IsStatePublished(FileState state) {
      if (state == null)
        return false;

      return state.Published;
    }

    static string GetExceptionMessage(Exception ex) {

      string message = null;
      // These are exact type checks: subclasses of DbSchemaVersionException or VaultException get
      // the generic text, while any DbException subclass gets databaseError. For example,
      // FileExists with a Path formats fileNameExists with that path; with an empty Path it shows
      // fileExistsError.
      if (ex.GetType() == typeof(DbSchemaVersionException))
        message = ex.Message;
      else if (ex.GetType().IsSubclassOf(typeof(System.Data.Common.DbException)))
        message = String.Format(Seagull.Librarian.Properties.Resources.databaseError, ex.Message);
      else if (ex.GetType() == typeof(VaultException)) {
        VaultException vaultException = ex as VaultException;
        switch (vaultException.ExceptionCode) {
          case VaultException.Code.DirectoryExists:
          case VaultException.Code.DirectoryIsARoot:
          case VaultException.Code.DirectoryNotFound:
          case VaultException.Code.FileIsCheckedIn:
            message = ex.Message;
            break;
          case VaultException.Code.DirectoryNameExists:
            message = String.IsNullOrEmpty(vaultException.Path)
              ? Seagull.Librarian.Properties.Resources.directoryExistsError
              : String.Format(Seagull.Librarian.Properties.Resources.directoryNameExists, vaultException.Path);
            break;
          case VaultException.Code.FileExists:
            message = String.IsNullOrEmpty(vaultException.Path) 
              ? Seagull.Librarian.Properties.Resources.fileExistsError 
              : String.Format(Seagull.Librarian.Properties.Resources.fileNameExists, vaultException.Path);
            break;
          case VaultException.Code.FileExistsDeleted:
            message = String.IsNullOrEmpty(vaultException.Path) 
              ? Seagull.Librarian.Properties.Resources.fileExistsError 
              : String.Format(Seagull.Librarian.Properties.Resources.fileNameExistsDeleted, vaultException.Path);
            break;
          case VaultException.Code.StateInUse:
            message = Seagull.Librarian.Properties.Resources.stateInUseError;
            break;
          case VaultException.Code.DataBaseAccessError:
            message = Seagull.Librarian.Properties.Resources.dbConnectFailed;
            break;
          case VaultException.Code.FileLocked:
            message = Seagull.Librarian.Properties.Resources.fileLockedError;
            break;
          // Unlisted codes leave the message null and end in the generic text.
          default:
            break;
        }
      }

      if (message == null)
        message = String.Format(Seagull.Librarian.Properties.Resources.operationFailed, ex.Message);
      return message;
    }

    /// <summary>
    /// Offers the wizard; either answer leaves HandleException reporting the error as handled.
    /// </summary>
    private static void HandleDbNotConfigured() {
      DialogResult result = ShowMessage(
        Seagull.Librarian.Properties.Resources.dbNotConfigured,
        MessageBoxButtons.YesNo,
        MessageBoxIcon.Information,
        MessageBoxDefaultButton.Button1
      );
      if (result == DialogResult.Yes) {
        SeagullAppManager.RunDatabaseWizard(new string[0]);
      }
    }

    /// <summary>
    /// Always returns true, so every schema error counts as handled.
    /// </summary>
    private static bool HandleDbSchemaException(DbSchemaVersionException dbex) {

      // Librarian didn't pass version info.
      if (dbex.ExpectedVersion == 0 || dbex.ActualVersion == 0) {
        ShowMessage(dbex.Message, MessageBoxIcon.Error);
        return true;
      }

      // Only a database older than expected gets the upgrade offer, for example actual 3 and
      // expected 5; a newer one goes straight to the mismatch message.
      if (dbex.ExpectedVersion > dbex.ActualVersion) {
        DialogResult result = ShowMessage(
          Seagull.Librarian.Properties.Resources.upgradeNeededDatabase,
          MessageBoxButtons.YesNo,
          MessageBoxIcon.Information,
          MessageBoxDefaultButton.Button1
        );
        if (result == DialogResult.Yes) {
          // A wizard result of 1 ends here; No or any other result still shows the mismatch
          // message.
          if (SeagullAppManager.RunDatabaseWizardUpgrade() == 1)
            return true;
        }
      }

      // The actual version is the first format argument and the expected version is the second.
      string message = string.Format(Seagull.Librarian.Properties.Resources.dbVersionMismatch, dbex.ActualVersion, dbex.ExpectedVersion);
      ShowMessage( message, MessageBoxIcon.Error);
      return true;
    } 
  }
}
