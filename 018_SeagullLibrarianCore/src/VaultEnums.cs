using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Seagull.Librarian.Core
{
   public enum TransactionType
   {
      Add,
      Rollback,
      Delete,
      Undelete,
      Rename,
      ChangeState,
      CheckOut,
      CheckIn,
      Revert,
      AddComment,
      /// <summary>The first revision of an item: recorded as Add.</summary>
      AddChild = Add,
      /// <summary>A later revision of an item: recorded as CheckIn.</summary>
      AddRevision = CheckIn,
      /// <summary>The lock is cleared without a new revision: recorded as Revert.</summary>
      CancelCheckOut = Revert
   }

   [Flags]
   public enum ListingFlags
   {
      Recursive = 0x1,
      HideUnopenable = 0x4,
      HideFiles = 0x8,
      HideFolders = 0x10,
      HideDeleted = 0x20,
      HideUnpublished = 0x40,
      DefaultUniversal = HideDeleted,
      DefaultEditCentric = HideDeleted | HideUnopenable,
      DefaultPrintCentric = HideDeleted | HideUnpublished,
      // The names the Librarian dialogs use for the flags above.
      DirectoriesOnly = HideFiles,
      FilesOnly = HideFolders,
      NotDeleted = HideDeleted,
      NotOpenable = HideUnopenable,
      // Kinds of entries a listing includes; all are included unless hidden, so they add no bit.
      Directory = 0,
      File = 0,
      Item = 0
   }

   public interface IWorkflow
   {
      ReadOnlyCollection<FileState> GetStates();

      bool HasPublishedWorkflowState
      {
         get;
      }

      void SetFileState(string path, int stateId, string comment);
      VaultItem SetFileState(string path, int stateId, VaultItem transactionProperties,
         IEnumerable<VaultItem.Property> requestedProperties);

      void UpdateWorkflow(WorkflowChange workflowChange);
   }

   [Flags]
   public enum DeleteFlags
   {
      None,
      Recursive
   }

   public enum ChildType
   {
      Files,
      Directories,
      FilesAndDirectories,
   }

   [Flags]
   public enum PutFlags
   {
      None,
      ThrowIfFileExists
   }

   public enum EXTENDED_NAME_FORMAT
   {
      NameUnknown = 0,
      NameFullyQualifiedDN = 1,
      NameSamCompatible = 2,
      NameDisplay = 3,
      NameUniqueId = 6,
      NameCanonical = 7,
      NameUserPrincipal = 8,
      NameCanonicalEx = 9,
      NameServicePrincipal = 10,
      NameDnsDomain = 12
   }

   public interface IDifferable<T>
      where T:class
   {
      void Diff( T other );
   }
}
