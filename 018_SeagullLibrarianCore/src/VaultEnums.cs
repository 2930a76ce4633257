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
      AddComment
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
      DefaultPrintCentric = HideDeleted | HideUnpublished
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
