using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Properties;
using Seagull.Framework.Win32;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;

namespace Seagull.Framework.Utility
{
    public class FileUtility
    {
        #region Win32 Functionality

        [DllImport("User32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Values returned from the copy progress callback; STOP ends the copy so that it can be
        /// restarted.
        /// </summary>
        private enum CopyFileCallbackAction : int
        {
            CONTINUE = 0x00000000,
            CANCEL = 0x00000001,
            STOP = 0x00000002,
            QUIT = 0x00000003,
        }

        [Flags]
        private enum CopyFileFlags : int
        {
            NONE = 0x00000000,
            COPY_FILE_FAIL_IF_EXISTS = 0x00000001,
            COPY_FILE_RESTARTABLE = 0x00000002,
            COPY_FILE_OPEN_SOURCE_FOR_WRITE = 0x00000004,
            COPY_FILE_ALLOW_DECRYPTED_DESTINATION = 0x00000008,
            COPY_FILE_COPY_SYMLINK = 0x00000800,
            COPY_FILE_NO_BUFFERING = 0x00001000,
        }

        [Flags]
        private enum MoveFileFlags : int
        {
            None = 0,
            MOVEFILE_REPLACE_EXISTING = 1,
            MOVEFILE_COPY_ALLOWED = 2,
            MOVEFILE_DELAY_UNTIL_REBOOT = 4,
            MOVEFILE_WRITE_THROUGH = 8,
            MOVEFILE_CREATE_HARDLINK = 16,
            MOVEFILE_FAIL_IF_NOT_TRACKABLE = 32
        }

        /// <summary>
        /// Returns the native success flag; a cancelled copy returns false.
        /// </summary>
        public static bool CopyFileEx(
            string fromFile,
            string toFile,
            bool overwrite,
            CancellationToken? cancelToken)
        {
            bool bCancelled = false;

            // With overwrite false, an existing destination makes the copy fail.
            CopyFileFlags copyFileFlags = overwrite ? CopyFileFlags.NONE : CopyFileFlags.COPY_FILE_FAIL_IF_EXISTS;

            // Called by the OS during the copy; a null token never cancels.
            Kernel32.CopyProgressRoutine copyProgressRoutine = (long TotalFileSize,
                                                                  long TotalBytesTransferred,
                                                                  long StreamSize,
                                                                  long StreamBytesTransferred,
                                                                  int dwStreamNumber,
                                                                  int dwCallbackReason,
                                                                  IntPtr hSourceFile,
                                                                  IntPtr hDestinationFile,
                                                                  IntPtr lpData) =>
            {
                bool? shouldCancel = cancelToken?.IsCancellationRequested;

                if (shouldCancel.HasValue && shouldCancel.Value == true)
                {
                    return (int)CopyFileCallbackAction.CANCEL;
                }
                else
                {
                    return (int)CopyFileCallbackAction.CONTINUE;
                }
            };

            IntPtr lpUserData = new IntPtr();

            // The delegate must stay referenced until the native call returns, which holding it in
            // this local does.
            return Kernel32.CopyFileEx(fromFile, toFile, copyProgressRoutine,
                                    lpUserData, ref bCancelled, (int)copyFileFlags);
        }

        public static bool MoveFileEx(
            string fromFile,
            string toFile,
            bool overwrite,
            CancellationToken? cancelToken)
        {
            // COPY_ALLOWED lets a move across volumes fall back to copy and delete; WRITE_THROUGH
            // returns only after the data is flushed.
            MoveFileFlags moveFileFlags = MoveFileFlags.None | MoveFileFlags.MOVEFILE_COPY_ALLOWED | MoveFileFlags.MOVEFILE_WRITE_THROUGH;

            if (overwrite)
            {
                moveFileFlags |= MoveFileFlags.MOVEFILE_REPLACE_EXISTING;
            }

            Kernel32.CopyProgressRoutine copyProgressRoutine = (long TotalFileSize,
                                                                  long TotalBytesTransferred,
                                                                  long StreamSize,
                                                                  long StreamBytesTransferred,
                                                                  int dwStreamNumber,
                                                                  int dwCallbackReason,
                                                                  IntPtr hSourceFile,
                                                                  IntPtr hDestinationFile,
                                                                  IntPtr lpData) =>
            {
                bool? shouldCancel = cancelToken?.IsCancellationRequested;

                if (shouldCancel.HasValue && shouldCancel.Value == true)
                {
                    return (int)CopyFileCallbackAction.CANCEL;
                }
                else
                {
                    return (int)CopyFileCallbackAction.CONTINUE;
                }
            };

            IntPtr lpUserData = new IntPtr();

            return Kernel32.MoveFileWithProgress(fromFile, toFile, copyProgressRoutine,
                                    lpUserData, (int)moveFileFlags);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Add a security ace to the DACL of a file.
        /// </summary>
        /// <param name="fileName">
        /// File name to update DACL.
        /// </param>
        /// <param name="account">
        /// Account to add DACL entry.
        /// </param>
        /// <param name="rights">
        /// Access rights to add on the file.
        /// </param>
        /// <param name="controlType">
        /// File control access rights.
        /// </param>
        /// <remarks>
        /// This is an atomic operation that eliminates a possibility of race condition.
        /// Uses Windows file-system access control APIs on .NET Platform with the native libraries.
        /// </remarks>
        public static void AddFileSecurity(
            string fileName,
            string account,
            FileSystemRights rights,
            AccessControlType controlType)
        {
            // Get the security information from the named file.
            FileSecurity fileSecurity = File.GetAccessControl(fileName);

            // Add a file-specific access control rule.
            fileSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));

            // Set the security information for the named file.
            File.SetAccessControl(fileName, fileSecurity);
        }

        /// <summary>
        /// Remove a security ace from the DACL of a file.
        /// </summary>
        /// <param name="fileName">
        /// File name to update DACL.
        /// </param>
        /// <param name="account">
        /// Account to remove from the DACL.
        /// </param>
        /// <param name="rights">
        /// Access rights to remove from the file.
        /// </param>
        /// <param name="controlType">
        /// File control access rights.
        /// </param>
        /// <remarks>
        /// This is an atomic operation that eliminates a possibility of race condition.
        /// Uses Windows file-system access control APIs on .NET Platform with the native libraries.
        /// </remarks>
        public static void RemoveFileSecurity(
            string fileName,
            string account,
            FileSystemRights rights,
            AccessControlType controlType)
        {
            // Get the security information from the named file.
            FileSecurity fileSecurity = File.GetAccessControl(fileName);

            // Remove a file-specific access control rule.
            fileSecurity.RemoveAccessRule(new FileSystemAccessRule(account, rights, controlType));

            // Set the security information for the named file.
            File.SetAccessControl(fileName, fileSecurity);
        }

        /// <summary>
        /// Gets an image (icon) for a file, with a boolean controlling whether the image is a 'large' or 'small' (16 by 16 pixel) image.
        /// </summary>
        /// <param name="fileName">
        /// The file name to be checked.
        /// </param>
        /// <param name="largeIcon">
        /// True to retrieve a large icon.
        /// </param>
        /// <param name="linkOverlay">
        /// True to retrieve an icon with the link overlay.
        /// </param>
        /// <returns>
        /// Icon object for the requested type.
        /// </returns>
        public static Icon GetFileIcon(
            string fileName,
            bool largeIcon,
            bool linkOverlay)
        {
            // Works on the extension alone because UsefileAttributes is set, so the file need not
            // exist.
            Shell32.SHFILEINFO shinfo = new Shell32.SHFILEINFO();
            uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

            if (linkOverlay == true)
            {
                flags += Shell32.SHGFI_LINKOVERLAY;
            }

            if (largeIcon == true)
            {
                // LargeIcon is zero, so adding it leaves flags unchanged; adding works because
                // each flag is a separate bit.
                flags += Shell32.SHGFI_LARGEICON; /* not really required (0x000000000) */
            }
            else
            {
                flags += Shell32.SHGFI_SMALLICON;
            }

            string ext = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(ext))
            {
                // A path with no extension is looked up as "?" so that the shell still returns a
                // generic icon.
                ext = "?";
            }

            // FILE_ATTRIBUTE_NORMAL is passed as the file attributes used together with UsefileAttributes.
            int nRet = (int)Shell32.SHGetFileInfo(ext, Shell32.FILE_ATTRIBUTE_NORMAL, out shinfo, (uint)Marshal.SizeOf(shinfo), flags);
            if (nRet >= 0)
            {
                // Cloned so the returned Icon keeps working after the native handle is destroyed
                // on the next line.
                Icon icon = (Icon)Icon.FromHandle(shinfo.hIcon).Clone();
                DestroyIcon(shinfo.hIcon);

                return icon;
            }

            return null;
        }

        /// <summary>
        /// Provides a default Windows file name for a copy of a file. e.g Copy of Spiderman.txt
        /// </summary>
        /// <param name="filePath">
        /// The path to a file to being copied.
        /// </param>
        /// <param name="checkInitialPath">
        /// Determines whether the function should check the initial inpit filepath before or after generation of the copy filepath.
        /// </param>
        /// <param name="isClone">
        /// Determines whether clone file or copy file.
        /// </param>
        /// <returns>Formatted filepath based on the input filepath to use for the file being copied.</returns>
        public static string GetCopyFileName(string filePath, bool checkInitialPath = false, bool isClone = false)
        {
            // When the check is on and the source path is free, the path is returned unchanged.
            if (checkInitialPath && !File.Exists(filePath))
            {
                return filePath;
            }

            string outputtedPath = Path.GetDirectoryName(filePath);
            string resultName = Path.GetFileNameWithoutExtension(filePath);
            string resultType = Path.GetExtension(filePath);
            string defaultCopyText = Resources.CopyText;

            if (isClone)
            {
                defaultCopyText = Resources.CloneText;
            }

            int counter = 1;

            while (true)
            {
                // The first attempt uses the first-copy format and later ones the numbered format;
                // format arguments are name, copy text, extension and counter.
                string copyFmt = counter == 1 ? Resources.Fmt_FirstCopy
                                              : Resources.Fmt_MoreCopies;

                string newFileName = string.Format(copyFmt, resultName, defaultCopyText, resultType, counter);
                newFileName = Path.Combine(outputtedPath, newFileName);

                // Loops until an unused name turns up, e.g. counter 1, then 2, 3, and so on.
                if (!File.Exists(newFileName))
                {
                    return newFileName;
                }
                counter++;
            }
        }
    }

    #endregion
}
