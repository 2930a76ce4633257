/*
 * Makes PNG preview bytes from files on disk, and preview images from vault items.
 * GetPreviewFromFile chooses by extension: .btw goes through the BarTender thumbnail reader,
 * .btvbs renders the script text, and any other file is loaded as a bitmap. If a path throws, it
 * falls back to GetGeneratedPreview, and null means no preview could be made.
 * GetPreviewFromVaultItem first tries the item's stored preview, then its file data as an image.
 * As a last resort it writes the data to a temp file and runs it through GetPreviewFromFile. One
 * lazily created ThumbnailCreator is shared by the public property and the generated previews.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Data;
using Seagull.Framework.Utility;
using Seagull.Librarian.Core.Properties;
using Seagull.Librarian.Core.DataAccess;
using Seagull.Framework.Logging;
using Seagull.Services.SecuritySettings.Client;
using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Librarian.Core
{
   public static class FilePreviewUtility
   {
      /// <summary>
      /// GetGeneratedPreview sets DesiredSize to 1024x1024 on this shared instance, and the setting
      /// stays for later users of the property.
      /// </summary>
      private static ThumbnailCreator _thumbnailCreator;

      public static ThumbnailCreator ThumbnailCreator
      {
         get
         {
            if (_thumbnailCreator == null)
               _thumbnailCreator = new ThumbnailCreator();
            return _thumbnailCreator;
         }
      }

      /// <summary>
      /// Returns an 800x600-bounded PNG thumbnail. It returns null when the reader gives no image,
      /// and the generated preview when reading throws.
      /// </summary>
      public static byte[] GetBarTenderPreviewFromFile(string file)
      {
         Seagull.Framework.Utility.BtThumbnail btThumbnail = new BtThumbnail(file);
         try
         {
            using (Bitmap bmpThumb = btThumbnail.GetThumbnailImage(800, 600))
            {
               if (bmpThumb != null)
               {
                  using (MemoryStream m = new MemoryStream())
                  {
                     bmpThumb.Save(m, ImageFormat.Png);
                     return m.ToArray();
                  }
               }
            }
         }
         catch
         {
            return GetGeneratedPreview(file);
         }

         return null;
      }

      /// <summary>
      /// Draws the whole script text in black Verdana 12 from the top-left of a white 800x600
      /// bitmap. Text past the edges is cut off. An unreadable file falls back to the generated
      /// preview.
      /// </summary>
      public static byte[] GetBarTenderScriptPreviewFromFile(string file)
      {
         try
         {
            using ( StreamReader sr = new StreamReader( file ) )
            {
               string scriptContent = sr.ReadToEnd();

               using (Bitmap bmp = new Bitmap(800,600))
               {
                  using (Graphics gfx = Graphics.FromImage(bmp))
                  {
                     gfx.Clear(Color.White);
                     Font drawFont = new Font("Verdana", 12);

                     gfx.DrawString(scriptContent, drawFont, Brushes.Black, 0.0f, 0.0f);

                     gfx.Save();
                     if ( bmp != null )
                     {
                        using (MemoryStream m = new MemoryStream())
                        {
                           bmp.Save(m, ImageFormat.Png);
                           return m.ToArray();
                        }
                     }
                  }
               }
            }
         }
         catch
         {
            return GetGeneratedPreview(file);
         }

         return null;
      }

      /// <summary>
      /// The extension is compared without regard to case, so "label.BTW" also takes the BarTender
      /// path.
      /// </summary>
      public static byte[] GetPreviewFromFile( string file )
      {
         if ( StringUtility.EqualInvariantCultureIgnoreCase( Path.GetExtension( file ) , ".btw" ) )
         {
            return GetBarTenderPreviewFromFile( file );
         }
         else if ( StringUtility.EqualInvariantCultureIgnoreCase( Path.GetExtension( file ) , ".btvbs" ) )
         {
            return GetBarTenderScriptPreviewFromFile( file );
         }
         else
         {
            try
            {
               // Bitmap throws for files it cannot decode, which sends them to the generated
               // preview.
               using (Bitmap bmp = new Bitmap(file))
               {
                  if (bmp != null)
                  {
                     using (MemoryStream m = new MemoryStream())
                     {
                        bmp.Save(m, ImageFormat.Png);
                        return m.ToArray();
                     }
                  }
               }
            }
            catch
            {
               return GetGeneratedPreview(file);
            }
         }

         return null;
      }
   
      /// <summary>
      /// Swallows every exception and returns null both on failure and when the creator gives no
      /// image.
      /// </summary>
      private static byte[] GetGeneratedPreview(string file)
      {
         try
         {
            if (_thumbnailCreator == null)
               _thumbnailCreator = new ThumbnailCreator();
            // The size is set again on each call because the instance is shared.
            _thumbnailCreator.DesiredSize = new Size(1024, 1024);
            using (Bitmap bmp = _thumbnailCreator.GetThumbnail(file))
            {
               if (bmp != null)
               {
                     using (MemoryStream m = new MemoryStream())
                     {
                       bmp.Save(m, ImageFormat.Png);
                       return m.ToArray();
                     }
               }
            }
         }
         catch (Exception)
         {
            return null;
         }

         return null;
      }

      public static System.Drawing.Image GetPreviewFromVaultItem(VaultItem item)
      {
         // Empty or one-byte preview data counts as no preview.
         if (item.PreviewData != null && item.PreviewData.Length > 1)
         {
            try
            {
               using (MemoryStream m = new MemoryStream(item.PreviewData))
               using (Bitmap streamBmp = new Bitmap(m))
               {
                  // The copy does not depend on the stream, so it stays usable after the stream is
                  // disposed. The caller owns the returned image.
                  Bitmap bmp = new Bitmap(streamBmp);
                  return bmp;
               }
            }
            catch
            {
               // Stored preview bytes that do not decode fall back to building a preview from the
               // file data.
               return CreatePreviewFromVaultItem(item);
            }
         }

         return CreatePreviewFromVaultItem(item);
      }

      private static System.Drawing.Image CreatePreviewFromVaultItem(VaultItem item)
      {
         Bitmap bmp = null;

         // BarTender documents and scripts are not images, so they skip the direct decode and go
         // straight to the temp-file route.
         if ( !StringUtility.EqualInvariantCultureIgnoreCase( Path.GetExtension( item.Name ) , ".btw" ) 
            && !StringUtility.EqualInvariantCultureIgnoreCase( Path.GetExtension( item.Name ) , ".btvbs" ) )
         {
            try
            {
               using (MemoryStream m = new MemoryStream(item.FileData))
               using (Bitmap streamBmp = new Bitmap(m))
               {
                  bmp = new Bitmap(streamBmp);
                  return bmp;
               }
            }
            catch
            {
            }
         }

         string tempPath = Path.Combine( Path.GetTempPath() , Path.GetRandomFileName() );
         // The temp file keeps the item's extension so that GetPreviewFromFile picks the matching
         // path. For example, "label.btw" becomes a random name ending in .btw.
         tempPath = Path.ChangeExtension( tempPath , Path.GetExtension( item.Name ) );

         try
         {
            File.WriteAllBytes(tempPath, item.FileData);
            byte[] data = GetPreviewFromFile(tempPath);

            if (data != null)
            {
               using (MemoryStream m = new MemoryStream(data))
               using (Bitmap streamBmp = new Bitmap(m))
               {
                  bmp = new Bitmap(streamBmp);
                  return bmp;
               }
            }
         }
         catch
         {
         }
         finally
         {
            // The temp file is removed on every exit, including the returns inside the try.
            if (File.Exists(tempPath))
               File.Delete(tempPath);
         }

         // Reached only when the temp-file route gave no data or threw, so bmp is still null.
         return bmp;
      }
   }

   /// <summary>
   /// Read-only list of change records made from the rows of a query result.
   /// </summary>
   public class VaultTransactionCollection : System.Collections.ObjectModel.ReadOnlyCollection<VaultTransaction>
   {
      public VaultTransactionCollection( IList<VaultTransaction> list ) :
         base(list)
      {
      }

      /// <summary>
      /// A null table gives an empty collection. Rows for which CreateVaultTransactionFromDataRow
      /// returns null are skipped, so the count can be smaller than the row count.
      /// </summary>
      public static VaultTransactionCollection Bind( DataTable table )
      {
         List<VaultTransaction> list = new List<VaultTransaction>();
         if (table != null)
         {
            foreach (DataRow row in table.Rows)
            {
               VaultTransaction trans = VaultTransaction.CreateVaultTransactionFromDataRow(row);
               if (trans != null)
                  list.Add(trans);
            }
         }
         return new VaultTransactionCollection(list);
      }
   }
}
