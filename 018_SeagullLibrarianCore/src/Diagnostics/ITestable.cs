/*
 * A runnable check: Run returns a bool, and GetParameters returns named values.
 */
using System.Collections.Generic;
using Seagull.Framework.Logging;

namespace Seagull.Librarian.Core.Diagnostics
{
   interface ITestable
   {
      bool Run();
      Dictionary<string , object> GetParameters();
   }
}
