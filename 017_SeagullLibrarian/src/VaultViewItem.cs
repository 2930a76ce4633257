/*
 * A list row that keeps its VaultItem in Tag and shows the item's name. A row without a VaultItem,
 * such as one made by the empty constructor, counts as a folder.
 */
using System.Windows.Forms;
using global::Seagull.Librarian.Core;
using Seagull.Librarian.Core;
using Seagull.Services.SecuritySettings.Client;

namespace Seagull.Librarian
{
	public class VaultViewItem : ListViewItem
	{
		public VaultViewItem()
		{ }

		public VaultViewItem(VaultItem item)
			:base(item.Name)
		{
			Tag = item;
		}
        
        public VaultViewItem(VaultItem item, int imageIndex)
			:base(item.Name, imageIndex)
        {
			Tag = item;
		}

		public bool IsFolder()
		{
			VaultItem vi = Tag as VaultItem;
			if (vi == null)
				return true;
			return vi.IsDirectory;
		}

		public VaultItem VaultItem
		{
			get
			{
				return Tag as VaultItem;
			}
			set
			{
				this.Tag = value;
			}
		}
	}
}
