/*
 * Supplies icons for a Windows Forms UI through one shared instance. The constructor loads eight
 * built-in icons, and GetIconIndex appends a file extension's shell icon the first time that
 * extension is asked for. Every add appends to all icon lists and to both ImageLists together, so
 * one index names the same picture at every size. Callers keep that index and pass it to the
 * static getters or use it with LargeImageList and SmallImageList.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using Seagull.Framework.Utility;
using System.Windows.Forms;
using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core.Drawing {
	public sealed class ImageManager {
		#region Structs

		/// <summary>
		/// Sequential layout with fixed-length strings mirrors the native structure that
		/// SHGetFileInfo fills, so Marshal.SizeOf gives the size the call expects.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SHFILEINFO {
			public IntPtr hIcon;
			public IntPtr iIcon;
			public uint dwAttributes;        
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		};
		#endregion

		#region Constants

		private const uint SHGFI_ICON = 0x100;
		private const uint SHGFI_LARGEICON = 0x0;
		private const uint SHGFI_SMALLICON = 0x1;
		private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
		private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

		/// <summary>
		/// These values hold only while the constructor adds its icons in exactly this order;
		/// reordering those calls shifts every index.
		/// </summary>
		public class Images {
			public const int Directory = 0;
			public const int DirectorySelected = 1;
			public const int DirectoryDeleted = 2;
			public const int DirectorySelectedAndDeleted = 3;
			public const int File = 4;
			public const int LockedFile = 5;
			public const int Drive = 6;
			public const int Check = 7;
		}
		#endregion

		#region DllImports

		[DllImport("shell32.dll")]
		public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

		[System.Runtime.InteropServices.DllImport("User32.dll")]
		public static extern int DestroyIcon(IntPtr hIcon);
		#endregion

		#region Singleton part

		private static readonly ImageManager instance;
		static ImageManager() {
			instance = new ImageManager();
		}
		#endregion

		#region Private fields

		/// <summary>
		/// _icons keeps each icon as supplied, the two size lists and ImageLists keep resized
		/// copies, and _menuImages holds a null slot per entry until GetMenuImage fills it.
		/// </summary>
		private List<Icon> _icons = new List<Icon>();
		private List<Icon> _largeIcons = new List<Icon>();
		private List<Icon> _smallIcons = new List<Icon>();
		private List<Image> _menuImages = new List<Image>();

		/// <summary>
		/// Maps an extension to its index, ignoring case, so ".TXT" and ".txt" share one entry;
		/// failed lookups are stored here with their fallback index.
		/// </summary>
		private Dictionary<String, int> _extensions = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		
		private ImageList _largeImageList;
		private ImageList _smallImageList;
		#endregion

		#region Public properties

		public static ImageList LargeImageList {
			get { return instance._largeImageList; }
		}

		public static ImageList SmallImageList {
			get { return instance._smallImageList; }
		}
		#endregion

		#region Construction
		private ImageManager() {
			_largeImageList = new ImageList();
			_largeImageList.ImageSize = new Size(32, 32);
			_largeImageList.ColorDepth = ColorDepth.Depth32Bit;

			_smallImageList = new ImageList();
			_smallImageList.ImageSize = new Size(16, 16);
			_smallImageList.ColorDepth = ColorDepth.Depth32Bit;
			
			Icon directoryDeleted = ImageUtility.CreateDimmedIcon(Resources.DirectoryIcon);
			Icon directorySelectedAndDeleted = ImageUtility.CreateDimmedIcon(Resources.DirectorySelectedIcon);

			AddIcon(Resources.DirectoryIcon);
			AddIcon(Resources.DirectorySelectedIcon);
			AddIcon(directoryDeleted);
			AddIcon(directorySelectedAndDeleted);
			AddIcon(Resources.FileIcon);
			AddIcon(Resources.LockedIcon);
			AddIcon(Resources.DriveIcon);
			AddIcon(Resources.check);
		}
		#endregion
		#region Adding elements to collections

		private void AddIcon(Icon icon) {
			_icons.Add(icon);
			AddIcon(new Icon(icon, this._smallImageList.ImageSize), new Icon(icon, this._largeImageList.ImageSize));
		}
		private void AddIcon(Icon smallIcon, Icon largeIcon) {
			_largeIcons.Add(largeIcon);
			_smallIcons.Add(smallIcon);
			_menuImages.Add(null);
			_largeImageList.Images.Add(largeIcon);
			_smallImageList.Images.Add(smallIcon);
		}
		private int AddIcon(String fileExtension, int defaultIndex) {
			int resultIndex = defaultIndex;
			try {
				SHFILEINFO shfi = new SHFILEINFO();
				uint flags = SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES;
				// SHGFI_USEFILEATTRIBUTES makes the shell answer from the extension and the
				// normal-file attribute, so no file with that name has to exist.
				SHGetFileInfo(fileExtension, FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
				// Icon.FromHandle does not own the handle, so the clone is taken before
				// DestroyIcon frees it, and the clone is what stays in the lists.
				Icon S = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
				DestroyIcon(shfi.hIcon);
				flags = SHGFI_ICON | SHGFI_LARGEICON | SHGFI_USEFILEATTRIBUTES;
				SHGetFileInfo(fileExtension, FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
				Icon L = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
				DestroyIcon(shfi.hIcon);
				_icons.Add(L);
				AddIcon(S, L);
				// All lists grew by one together, so the last _icons index is the new entry's
				// index everywhere; with only the eight built-ins present, the first extension
				// gets 8.
				resultIndex = _icons.Count - 1;
			} catch (Exception) { }
			_extensions[fileExtension] = resultIndex;
			return resultIndex;
		}
		#endregion
		#region Getting elements from collections

		public static Icon GetIcon(int iconIndex) {
			return instance._icons[iconIndex];
		}
		public static Icon GetLargeIcon(int iconIndex) {
			return instance._largeIcons[iconIndex];
		}
		public static Icon GetSmallIcon(int iconIndex) {
			return instance._smallIcons[iconIndex];
		}
		public static Image GetMenuImage(int iconIndex) {
			// The menu bitmap is made from the small icon on first request and reused afterwards.
			if (instance._menuImages[iconIndex] == null) {
				Icon smallIcon = GetSmallIcon(iconIndex);
				instance._menuImages[iconIndex] = smallIcon.ToBitmap();
			}
			return instance._menuImages[iconIndex];
		}
		public static int GetIconIndex(String fileExtension, int defaultIndex, out bool existed) {
			// The lock covers the lookup and the insert together, so two callers asking for a new
			// extension add it only once; existed is false for the caller that added it, even when
			// the result is the fallback index.
			lock (instance._icons) {
				existed = instance._extensions.TryGetValue(fileExtension, out int iconIndex);
				if (!existed) {
					iconIndex = instance.AddIcon(fileExtension, defaultIndex);
				}
				return iconIndex;
			}
		}
		#endregion
	}
}
