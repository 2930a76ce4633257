/*
 * Static helpers for workflow: a single-bit mask from an enumeration value, two permission probes
 * passed to SecuritySupport, and a published-state check that accepts null.
 */
using Seagull.Services.SecuritySettings.Client;
using Seagull.Services.SecuritySettings.Contracts;
using Seagull.Librarian.Core;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core
{
   class WorkflowSupport
   {
      public static ulong GetEnumerationBit(int enumeration)
      {
         // Example: 3 gives 8. C# masks a ulong shift count to its low six bits, so 64 gives 1.
         return 1UL << enumeration;
      }

      public static bool HasPotentialOpenPublishedPermission()
      {
         return SecuritySupport.HasPotentialPermission(SecurityPermission.Workflow_OpenPublished);
      }

      public static bool HasPotentialModifyFilesPermission()
      {
         return SecuritySupport.HasPotentialPermission(SecurityPermission.Workflow_ModifyFiles);
      }

      public static bool IsStatePublished(FileStateEntity state)
      {
         if (state == null)
            return false;

         return state.Published;
      }
   }
}
