using System;
using System.CodeDom.Compiler;

using Seagull.Framework.Logging;
using Seagull.Librarian.Core.DataAccess;

namespace Seagull.Librarian.Core
{
   [SerializableAttribute()]
   [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
   public enum PeriodUnitType
   {
      Days,
      Weeks,
      Months
   }
}
