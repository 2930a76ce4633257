/*
 * Entity for rows of the SystemData table: a named entry keyed by DataID, whose Value is an
 * arbitrary byte array and whose ModifiedTime is a raw Int64.
 */
using System;
using Seagull.Librarian.Core;

namespace Seagull.Librarian.Core.DataAccess
{
   [VaultTable("SystemData")]
   class SystemDataEntity : GenericEntity<SystemDataEntity>
   {
      public class Field
      {
         public const string DataID = "DataID";
         public const string Name = "Name";
         public const string Value = "Value";
         public const string ModifiedTime = "ModifiedTime";
      }

      private int _dataID;
      private string _name;
      /// <summary>
      /// Stored as raw bytes, so any string or number kept here must be encoded and decoded by the
      /// caller.
      /// </summary>
      private byte[] _value;
      private Int64 _modifiedTime;

      #region Public Properties
      [VaultPrimaryKey]
      public int DataID
      {
         get { return _dataID; }
         set { _dataID = value; }
      }

      public string Name
      {
         get { return _name; }
         set { _name = value; }
      }

      public byte[] Value
      {
         get { return _value; }
         set { _value = value; }
      }

      public Int64 ModifiedTime
      {
         get { return _modifiedTime; }
         set { _modifiedTime = value; }
      }
      #endregion
   }
}
