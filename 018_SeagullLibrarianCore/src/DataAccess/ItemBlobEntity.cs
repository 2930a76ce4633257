/*
 * Entity for rows of the LibItemBlobs table: BlobID is the primary key and Data holds the raw
 * bytes, while Field holds the column names as strings.
 */
namespace Seagull.Librarian.Core.DataAccess
{
   [VaultTable("LibItemBlobs")]
   class ItemBlobEntity : GenericEntity<ItemBlobEntity>
   {
      public class Field
      {
         public const string BlobID = "BlobID";
         public const string Data = "Data";
         public const string Size = "Size";
      }

      private int _blobID;
      private byte[] _data;

      #region Public Properties
      [VaultPrimaryKey]
      public int BlobID
      {
         get { return _blobID; }
         set { _blobID = value; }
      }

      public byte[] Data
      {
         get { return _data; }
         set { _data = value; }
      }
      #endregion
   }
}
