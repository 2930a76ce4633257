using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;


namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Utilities for fun, profit and other improved things when dealing
	/// with the clipboard in WPF/.net.
    /// </summary>
    public static class ClipboardUtility
    {
	    /// <summary>
	    /// The clipboard format under which the Windows shell reads the preferred drop effect. The
	    /// setter and both getters use it, so they always address the same entry.
	    /// </summary>
	    private const string _effectFormat = "Preferred DropEffect";
	

	    /// <summary>
	    /// Sets a collection of file paths in the Windows clipboard
	    /// with additional information on the drag/drop behavior
	    /// for file copy operations.
        /// </summary>
        /// <param name="fileDropList">list of file paths to place
        /// in the clipboard.</param>
        /// <param name="effects">Custom drag/drop effects to include
        /// with the SetFileDropList content.</param>
	    public static void SetFileDropList(StringCollection fileDropList, 
		    DragDropEffects effects)
	    {
		    // Copies into an array so that all three overloads end in the array overload.
		    string[] files = new string[fileDropList.Count];
		    fileDropList.CopyTo(files, 0);
		    SetFileDropList(files, effects);
	    }

	    /// <summary>
	    /// Sets a collection of file paths in the Windows clipboard
	    /// with additional information on the drag/drop behavior
	    /// for file copy operations.
	    /// </summary>
	    /// <param name="files">list of file paths to place
	    /// in the clipboard.</param>
	    /// <param name="effects">Custom drag/drop effects to include
	    /// with the SetFileDropList content.</param>
	    public static void SetFileDropList(string[] files, DragDropEffects effects)
	    {
		    // The file list and the effect go into one DataObject, so a single SetDataObject call
		    // publishes both together.
		    var clipboardContent = new DataObject(DataFormats.FileDrop, files);
		    SetDropEffects(clipboardContent, effects);
		    Clipboard.SetDataObject(clipboardContent);
	    }

	    /// <summary>
	    /// Sets a collection of file paths in the Windows clipboard
	    /// with additional information on the drag/drop behavior
	    /// for file copy operations.
	    /// </summary>
	    /// <param name="files">list of file paths to place
	    /// in the clipboard.</param>
	    /// <param name="effects">Custom drag/drop effects to include
	    /// with the SetFileDropList content.</param>
	    public static void SetFileDropList(IEnumerable<string> files, 
		    DragDropEffects effects)
	    {
		    SetFileDropList(files.ToArray(), effects);
	    }

        /// <summary>
        /// Sets the Preferred DropEffect property to a given set of
        /// flags on a DataObject.
        /// </summary>
        /// <param name="data">Data object representing clipboard content.</param>
        /// <param name="effects">Desired drag and drop effects.</param>
	    private static void SetDropEffects(IDataObject data, DragDropEffects effects)
	    {
		    var ms = new MemoryStream(4);

		    // The effect is written as a 4-byte little-endian value. Only the low byte comes from
		    // effects, so Copy (1) becomes {1, 0, 0, 0}.
		    byte[] bytes = new byte[] { (byte)effects, 0, 0, 0};
		    ms.Write(bytes, 0, bytes.Length);
		    data.SetData(_effectFormat, ms);
	    }

        /// <summary>
        /// Gets the Preferred DropEffect from a IDataObject compatible class.
        /// </summary>
        /// <returns>Gets the current drag/drop effects set for the clipboard.
        /// Note that this refers to copy&amp;paste operations for files.</returns>
	    public static DragDropEffects GetDragDropEffects()
	    {
		    object data = Clipboard.GetData(_effectFormat);
		    if (data != null)
		    {
			    // A stream that cannot be read as four bytes reports None instead of throwing.
			    try
			    {
				    var dragDropActions = data as MemoryStream;
				    if (dragDropActions != null)
				    {
					    BinaryReader reader = new BinaryReader(dragDropActions);
					    // Reads the same four bytes that SetDropEffects writes.
					    int effectFlags = reader.ReadInt32();
					    return (DragDropEffects)effectFlags;
				    }
			    }
			    catch
			    {
				    return DragDropEffects.None;
			    }
		    }

		    return DragDropEffects.None;
	    }

	    /// <summary>
	    /// A helper method to determine if the clipboard contains
	    /// drag/drop information.
	    /// </summary>
	    /// <returns><c>True</c> if the clipboard contains drag/drop
	    /// information, false if not.</returns>
	    public static bool ContainsDragDropEffects()
	    {
		    // Checks only that the format is present, not that it decodes.
		    return Clipboard.GetData(_effectFormat) != null;
	    }
    }
}
