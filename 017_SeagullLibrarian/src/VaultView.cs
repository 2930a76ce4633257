using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Seagull.Librarian.Core;
using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Librarian
{
	/// <summary>
	/// The file dialog's list of one vault folder: its subfolders, then the files matching
	/// FilePattern, in the chosen view style. Thumbnails come from the items' preview data on a
	/// background worker. Renaming an entry renames it in the vault.
	/// </summary>
	internal class VaultView : ListView
	{
		public enum VaultViewStyle
		{
			Detail,
			Tile,
			List,
			Thumbnail
		}

		private static readonly string[] ColumnNames = { "Name", "Revision", "Size", "Modified", "Modified By", "Computer", "Comment" };
		private static readonly VaultItem.Property[] ListedProperties =
		{
			VaultItem.Property.Name, VaultItem.Property.Path, VaultItem.Property.IsDirectory, VaultItem.Property.Revision,
			VaultItem.Property.Size, VaultItem.Property.ModifiedTime, VaultItem.Property.UserName, VaultItem.Property.Computer,
			VaultItem.Property.Comment
		};

		private readonly List<Keys> _trappedKeys = new List<Keys>();
		private readonly int[] _columnWidths = { 200, 60, 80, 140, 120, 100, 200 };
		private readonly ImageList _smallImages = new ImageList { ImageSize = new Size(16, 16), ColorDepth = ColorDepth.Depth32Bit };
		private readonly ImageList _largeImages = new ImageList { ImageSize = new Size(96, 96), ColorDepth = ColorDepth.Depth32Bit };
		private readonly List<BackgroundWorker> _workers = new List<BackgroundWorker>();
		private VaultViewStyle _viewStyle = VaultViewStyle.Detail;
		private string _filePattern = string.Empty;

		public VaultView()
		{
			for (int i = 0; i < ColumnNames.Length; i++)
			{
				Columns.Add(ColumnNames[i], _columnWidths[i]);
			}

			_smallImages.Images.Add(FolderGlyph(16));
			_smallImages.Images.Add(FileGlyph(16));
			_largeImages.Images.Add(FolderGlyph(96));
			_largeImages.Images.Add(FileGlyph(96));
			SmallImageList = _smallImages;
			LargeImageList = _largeImages;
			View = View.Details;
		}

		/// <summary>
		/// Raised after a folder has been listed.
		/// </summary>
		public event EventHandler AfterFill;

		public List<Keys> TrappedKeys
		{
			get { return _trappedKeys; }
		}

		/// <summary>
		/// Set by a caller that has already checked the rename permission for the next edit.
		/// </summary>
		public bool RenamePermissionChecked { get; set; }

		public int SelectedCount
		{
			get { return SelectedItems.Count; }
		}

		/// <summary>
		/// Semicolon separated wildcards for the files shown, e.g. "*.btw;*.lnk"; empty shows all.
		/// </summary>
		public string FilePattern
		{
			get { return _filePattern; }
			set { _filePattern = value ?? string.Empty; }
		}

		public VaultViewStyle ViewStyle
		{
			get { return _viewStyle; }
			set
			{
				_viewStyle = value;
				View = value == VaultViewStyle.Detail ? View.Details : value == VaultViewStyle.Tile ? View.Tile
					: value == VaultViewStyle.List ? View.List : View.LargeIcon;
			}
		}

		/// <summary>
		/// Lists the folder at path (a vault path such as "lib://Labels"). Thumbnails of the files
		/// follow from a background worker.
		/// </summary>
		public void AddVaultItemsForPath(string path)
		{
			StopBackgroundWorkers();
			BeginUpdate();
			Items.Clear();
			while (_largeImages.Images.Count > 2)
			{
				_largeImages.Images.RemoveAt(2);
			}

			List<VaultItem> files = new List<VaultItem>();
			Regex pattern = PatternRegex(_filePattern);
			try
			{
				IEnumerable<VaultItem> listing = Vault.GetDirectoryListing(path, ListingFlags.NotDeleted, ListedProperties, false);
				foreach (VaultItem item in listing.OrderBy(i => !i.IsDirectory).ThenBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase))
				{
					if (!item.IsDirectory && pattern != null && !pattern.IsMatch(item.Name))
					{
						continue;
					}

					VaultViewItem viewItem = new VaultViewItem(item, item.IsDirectory ? 0 : 1);
					viewItem.SubItems.Add(item.IsDirectory ? string.Empty : Convert.ToString(item.Revision));
					viewItem.SubItems.Add(item.IsDirectory ? string.Empty : Utility.ToHumanReadableBytes(item.Size));
					viewItem.SubItems.Add(item.ModifiedTime.ToString());
					viewItem.SubItems.Add(item.UserName ?? string.Empty);
					object computer;
					item.TryGetValue(VaultItem.Property.Computer, out computer);
					viewItem.SubItems.Add(Convert.ToString(computer));
					viewItem.SubItems.Add(item.Comment ?? string.Empty);
					Items.Add(viewItem);
					if (!item.IsDirectory)
					{
						files.Add(item);
					}
				}
			}
			finally
			{
				EndUpdate();
			}

			if (files.Count > 0)
			{
				StartThumbnailWorker(files);
			}

			if (AfterFill != null)
			{
				AfterFill(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Makes "New Folder" (numbered when the name is taken) in the vault folder and starts
		/// renaming it; the owner adds the folder to the tree when the edit ends.
		/// </summary>
		public void AddNewFolder(VaultItem parentDirectory)
		{
			if (parentDirectory == null)
			{
				return;
			}

			HashSet<string> names = new HashSet<string>(Items.Cast<ListViewItem>().Select(i => i.Text), StringComparer.CurrentCultureIgnoreCase);
			string name = Properties.Resources.newFolderName;
			for (int i = 2; names.Contains(name); i++)
			{
				name = Properties.Resources.newFolderName + " (" + i + ")";
			}

			string path = VaultPath.Combine(parentDirectory.Path, name);
			if (!Vault.MakeDirectory(path))
			{
				return;
			}

			VaultItem folder = new VaultItem();
			folder.Name = name;
			folder.Path = path;
			folder.IsDirectory = true;
			VaultViewItem item = new VaultViewItem(folder, 0);
			Items.Add(item);
			RenamePermissionChecked = true;
			LabelEdit = true;
			item.Selected = true;
			item.BeginEdit();
		}

		/// <summary>
		/// Shows a column at its width, or hides it by giving it no width.
		/// </summary>
		public void ShowColumn(int index, bool show)
		{
			if (index < 0 || index >= Columns.Count)
			{
				return;
			}

			if (!show && Columns[index].Width > 0)
			{
				_columnWidths[index] = Columns[index].Width;
			}

			Columns[index].Width = show ? _columnWidths[index] : 0;
		}

		/// <summary>
		/// Whether the mouse is over the column headers of the details view.
		/// </summary>
		public bool HeaderClicked()
		{
			if (View != View.Details)
			{
				return false;
			}

			int headerBottom = Items.Count > 0 ? Items[TopItem != null ? TopItem.Index : 0].Bounds.Top : Font.Height + 8;
			return PointToClient(MousePosition).Y < headerBottom;
		}

		public void StopBackgroundWorkers()
		{
			foreach (BackgroundWorker worker in _workers)
			{
				worker.CancelAsync();
			}

			_workers.Clear();
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return _trappedKeys.Contains(keyData) || base.IsInputKey(keyData);
		}

		/// <summary>
		/// An edit the caller has not cleared needs the right to remove files.
		/// </summary>
		protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
		{
			if (!RenamePermissionChecked && !FileDialogForm.HasPermission(SecurityPermission.File_Remove, true))
			{
				e.CancelEdit = true;
			}

			RenamePermissionChecked = false;
			base.OnBeforeLabelEdit(e);
		}

		/// <summary>
		/// Renames the entry in the vault before AfterLabelEdit is raised; a failed rename cancels
		/// the edit.
		/// </summary>
		protected override void OnAfterLabelEdit(LabelEditEventArgs e)
		{
			VaultViewItem item = Items[e.Item] as VaultViewItem;
			if (!e.CancelEdit && item != null && item.VaultItem != null && !string.IsNullOrEmpty(e.Label) &&
				!string.Equals(item.Text, e.Label, StringComparison.CurrentCulture))
			{
				try
				{
					string newPath = VaultPath.Combine(VaultPath.GetDirectoryName(item.VaultItem.Path), e.Label);
					if (Vault.Rename(item.VaultItem.Path, newPath, null))
					{
						item.VaultItem.Path = newPath;
						item.VaultItem.Name = e.Label;
					}
					else
					{
						e.CancelEdit = true;
					}
				}
				catch (Exception ex)
				{
					e.CancelEdit = true;
					Support.HandleException(ex);
				}
			}

			base.OnAfterLabelEdit(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopBackgroundWorkers();
				_smallImages.Dispose();
				_largeImages.Dispose();
			}

			base.Dispose(disposing);
		}

		private void StartThumbnailWorker(List<VaultItem> files)
		{
			BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
			worker.DoWork += (sender, e) =>
			{
				foreach (VaultItem file in files)
				{
					if (worker.CancellationPending)
					{
						e.Cancel = true;
						return;
					}

					try
					{
						VaultItem preview = Vault.Get(file.Path, VaultItem.Property.PreviewData);
						if (preview != null && preview.PreviewData != null && preview.PreviewData.Length > 1)
						{
							using (MemoryStream stream = new MemoryStream(preview.PreviewData))
							{
								worker.ReportProgress(0, Tuple.Create(file.Path, (Image)new Bitmap(Image.FromStream(stream), _largeImages.ImageSize)));
							}
						}
					}
					catch (Exception)
					{
					}
				}
			};
			worker.ProgressChanged += (sender, e) =>
			{
				if (worker.CancellationPending || IsDisposed)
				{
					return;
				}

				Tuple<string, Image> thumbnail = (Tuple<string, Image>)e.UserState;
				VaultViewItem item = Items.OfType<VaultViewItem>().FirstOrDefault(i => i.VaultItem.Path == thumbnail.Item1);
				if (item != null)
				{
					_largeImages.Images.Add(thumbnail.Item2);
					item.ImageIndex = _largeImages.Images.Count - 1;
				}
			};
			worker.RunWorkerCompleted += (sender, e) => _workers.Remove(worker);
			_workers.Add(worker);
			worker.RunWorkerAsync();
		}

		private static Regex PatternRegex(string filePattern)
		{
			string[] parts = filePattern.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts.Any(p => p.Trim() == "*.*" || p.Trim() == "*"))
			{
				return null;
			}

			return new Regex("^(" + string.Join("|", parts.Select(p => Regex.Escape(p.Trim()).Replace(@"\*", ".*").Replace(@"\?", "."))) + ")$",
				RegexOptions.IgnoreCase);
		}

		private static Bitmap FolderGlyph(int size)
		{
			Bitmap bitmap = new Bitmap(size, size);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.FillRectangle(Brushes.Goldenrod, size / 8, size / 4, size * 3 / 4, size / 2);
			}

			return bitmap;
		}

		private static Bitmap FileGlyph(int size)
		{
			Bitmap bitmap = new Bitmap(size, size);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.FillRectangle(Brushes.White, size / 4, size / 8, size / 2, size * 3 / 4);
				g.DrawRectangle(Pens.Gray, size / 4, size / 8, size / 2, size * 3 / 4);
			}

			return bitmap;
		}
	}
}
