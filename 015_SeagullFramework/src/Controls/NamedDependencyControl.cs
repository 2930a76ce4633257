/*
 * Builds a string-keyed dependency control preloaded with Item1 as "<Dependent>" and Item2 as
 * "<Dependency>", with _itemId set to Item1.
 */
using System.Collections.Generic;

namespace Seagull.Framework.Controls
{
    public class NamedDependencyControl : DependencyControl<string>
    {
        public NamedDependencyControl()
            : base()
        {
            _itemId = "Item1";

            _items.Add("Item1", new DependencyItem("Item1", "<Dependent>", new List<string>()));
            _items.Add("Item2", new DependencyItem("Item2", "<Dependency>", new List<string>()));
        }
    }
}
