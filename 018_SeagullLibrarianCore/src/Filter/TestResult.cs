using System;

namespace Seagull.Librarian.Core.Filter
{
   [Flags]
   enum TestResult
   {
      /// <summary>
      /// No evidence to prevent invocation.
      /// </summary>
      Allow = 0,

      /// <summary>
      /// Sufficient for invocation
      /// </summary>
      Published = 1,

      /// <summary>
      /// Sufficient reason to prevent invocation
      /// </summary>
      Deny = 2
   };
}
