/*
 * A dictionary from Property to object that serves as a typed property bag. The typed accessors
 * read through GetValue, which turns a missing key or a value of another type into the default.
 * They write through the indexer, which adds or overwrites the entry. PropertiesAreEqual compares
 * two bags entry by entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seagull.Librarian.Core
{
   /// <summary>
   /// A vault file, folder, revision or change record as a bag of properties. The same type
   /// carries transaction properties into Put/Lock/Delete and criteria into Get; a key that is
   /// absent reads as the type's default through the typed accessors.
   /// </summary>
   public class VaultItem : Dictionary<VaultItem.Property, object>
   {
      /// <summary>
      /// The properties a caller can request or supply.
      /// </summary>
      public enum Property
      {
         Name,
         Path,
         IsDirectory,
         IsDeleted,
         ItemID,
         CreatedTime,
         Revision,
         HeadRevision,
         LastWriteTime,
         Size,
         Bytes,
         Preview,
         State,
         IsPublished,
         IsInDraft,
         Locked,
         LockedByUser,
         Comment,
         ModifiedTime,
         DomainUserName,
         UserName,
         UserDisplayName,
         UserPrincipalName,
         Computer,
         Transaction,
         TransactionID,
         TransactionType,
         TransactionPath,
         RevisionTransaction,
         Action,
         ConnectionString,
         VersionObjectID,
         SHA,
         Properties,
         /// <summary>The file content; the same key as Bytes.</summary>
         FileData = Bytes,
         /// <summary>The preview image; the same key as Preview.</summary>
         PreviewData = Preview,
         /// <summary>The user holding the lock; the same key as LockedByUser.</summary>
         LockUser = LockedByUser,
      }

      public VaultItem()
      {
      }

      /// <summary>
      /// Copies the entries of other into a new dictionary; the values themselves, byte arrays
      /// included, are shared rather than cloned, and a null other throws ArgumentNullException.
      /// </summary>
      public VaultItem(VaultItem other)
         : base(other)
      {
      }

      private T GetValue<T>(Property key)
      {
         object value;
         // The boxed value must match the type exactly: a Size stored as 5L (a long) reads as 0
         // through the int accessor, and a stored null reads as default(T).
         return TryGetValue(key, out value) && value is T ? (T)value : default(T);
      }

      /// <summary>
      /// Setting a property to null stores a null entry rather than removing the key, so Count and
      /// PropertiesAreEqual still see it.
      /// </summary>
      public string Name { get { return GetValue<string>(Property.Name); } set { this[Property.Name] = value; } }
      public string Path { get { return GetValue<string>(Property.Path); } set { this[Property.Path] = value; } }
      public bool IsDirectory { get { return GetValue<bool>(Property.IsDirectory); } set { this[Property.IsDirectory] = value; } }
      public bool IsDeleted { get { return GetValue<bool>(Property.IsDeleted); } set { this[Property.IsDeleted] = value; } }
      /// <summary>
      /// An unset ItemID reads as 0, the same as a stored 0.
      /// </summary>
      public int ItemID { get { return GetValue<int>(Property.ItemID); } set { this[Property.ItemID] = value; } }
      public int Revision { get { return GetValue<int>(Property.Revision); } set { this[Property.Revision] = value; } }
      public int HeadRevision { get { return GetValue<int>(Property.HeadRevision); } set { this[Property.HeadRevision] = value; } }
      /// <summary>
      /// An unset time reads as DateTime.MinValue, the default of DateTime.
      /// </summary>
      public DateTime LastWriteTime { get { return GetValue<DateTime>(Property.LastWriteTime); } set { this[Property.LastWriteTime] = value; } }
      public int Size { get { return GetValue<int>(Property.Size); } set { this[Property.Size] = value; } }
      /// <summary>
      /// The array reference is stored and returned as is, so later changes to that array show in
      /// the bag.
      /// </summary>
      public byte[] FileData { get { return GetValue<byte[]>(Property.Bytes); } set { this[Property.Bytes] = value; } }
      public byte[] PreviewData { get { return GetValue<byte[]>(Property.Preview); } set { this[Property.Preview] = value; } }
      public string State { get { return GetValue<string>(Property.State); } set { this[Property.State] = value; } }
      public bool IsPublished { get { return GetValue<bool>(Property.IsPublished); } set { this[Property.IsPublished] = value; } }
      public bool IsInDraft { get { return GetValue<bool>(Property.IsInDraft); } set { this[Property.IsInDraft] = value; } }
      public bool Locked { get { return GetValue<bool>(Property.Locked); } set { this[Property.Locked] = value; } }
      public string LockUser { get { return GetValue<string>(Property.LockedByUser); } set { this[Property.LockedByUser] = value; } }
      public string Comment { get { return GetValue<string>(Property.Comment); } set { this[Property.Comment] = value; } }
      public DateTime ModifiedTime { get { return GetValue<DateTime>(Property.ModifiedTime); } set { this[Property.ModifiedTime] = value; } }
      public string UserName { get { return GetValue<string>(Property.UserName); } set { this[Property.UserName] = value; } }
      public int Transaction { get { return GetValue<int>(Property.Transaction); } set { this[Property.Transaction] = value; } }
      public int TransactionID { get { return GetValue<int>(Property.TransactionID); } set { this[Property.TransactionID] = value; } }
      public string TransactionPath { get { return GetValue<string>(Property.TransactionPath); } set { this[Property.TransactionPath] = value; } }
      public string ConnectionString { get { return GetValue<string>(Property.ConnectionString); } set { this[Property.ConnectionString] = value; } }

      /// <summary>
      /// True when both bags hold the same keys with equal values (byte arrays by content).
      /// </summary>
      public bool PropertiesAreEqual(VaultItem other)
      {
         // Equal counts, plus every key of this bag being found in other, mean both bags hold the
         // same set of keys.
         if (other == null || Count != other.Count)
            return false;
         foreach (KeyValuePair<Property, object> pair in this)
         {
            object value;
            if (!other.TryGetValue(pair.Key, out value))
               return false;
            // Byte arrays compare by content. All other values go through object.Equals, so boxed
            // numbers must share a type (5 and 5L differ), and reference types without their own
            // Equals, such as a VaultItem, compare by reference.
            bool equal = pair.Value is byte[] bytes && value is byte[] otherBytes ? bytes.SequenceEqual(otherBytes) : Equals(pair.Value, value);
            if (!equal)
               return false;
         }
         return true;
      }
   }
}
