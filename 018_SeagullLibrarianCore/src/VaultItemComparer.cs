/*
 * Orders vault items by Name using the inherited string comparison, with nulls placed first; two
 * nulls count as equal.
 */
using System.Collections.Generic;
using Seagull.Framework.Utility;
using Seagull.Framework;

namespace Seagull.Librarian.Core {
	public class VaultItemComparer : NaturalStringComparer, IComparer<VaultItem> {
		#region IComparer<VaultItem> Members

		public int Compare(VaultItem a, VaultItem b) {
			if (a == null) {
				if (b == null) {
					return 0;
				} else {
					return -1;
				}
			}
			else if (b == null) {
				return 1;
			}
			else {
				return base.Compare(a.Name, b.Name);
			}
		}
		#endregion
	}
}
