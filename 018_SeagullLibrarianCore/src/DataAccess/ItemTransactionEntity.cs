/*
 * Entity for one row of the LibItemTransactions table, recording an action on an item together
 * with its user, client, node, revision, state and times. Properties marked VaultForeignKey name
 * the entity whose key they hold, and VaultEntityInfo turns those into its ForeignKeys map.
 * TransactionID is the primary key.
 */
using System;

namespace Seagull.Librarian.Core.DataAccess
{
   [VaultTable("LibItemTransactions")]
   class ItemTransactionEntity : GenericEntity<ItemTransactionEntity>
   {
      /// <summary>
      /// Each constant equals its property name, so it also works as a key into
      /// VaultEntityInfo.FieldsByName.
      /// </summary>
      public class Field
      {
         public const string TransactionID = "TransactionID";
         public const string ActionID = "ActionID";
         public const string ClientID = "ClientID";
         public const string Comment = "Comment";
         public const string ItemID = "ItemID";
         public const string NodeID = "NodeID";
         public const string ParentTransactionID = "ParentTransactionID";
         public const string RevisionID = "RevisionID";
         public const string StateID = "StateID";
         public const string TransactionDateTime = "TransactionDateTime";
         public const string TransactionNumber = "TransactionNumber";
         public const string TransactionTimeLocal = "TransactionTimeLocal";
         public const string UserID = "UserID";
      }

      #region Member variables
      private int _transactionID;
      private int _actionID;
      private int _clientID;
      private string _comment;
      private int _itemID;
      private int _nodeID;
      /// <summary>
      /// The only nullable key here; a null value leaves the transaction without a parent link.
      /// </summary>
      private int? _parentTransactionID;
      private int _revisionID;
      private int _stateID;
      private Int64 _transactionDateTime;
      private int _transactionNumber;
      private Int64 _transactionTimeLocal;
      private int _userID;
      #endregion

      #region Public Properties
      /// <summary>
      /// Marked as the primary key, so VaultEntityInfo keeps it out of Fields and stores it as
      /// PrimaryKey.
      /// </summary>
      [VaultPrimaryKey]
      public int TransactionID
      {
         get { return _transactionID; }
         set { _transactionID = value; }
      }

      [VaultForeignKey(typeof(ActionEntity))]
      public int ActionID
      {
         get { return _actionID; }
         set { _actionID = value; }
      }

      [VaultForeignKey(typeof(ClientEntity))]
      public int ClientID
      {
         get { return _clientID; }
         set { _clientID = value; }
      }

      /// <summary>
      /// Has no key attribute and is the only string column.
      /// </summary>
      public string Comment
      {
         get { return _comment; }
         set { _comment = value; }
      }

      [VaultForeignKey(typeof(ItemEntity))]
      public int ItemID
      {
         get { return _itemID; }
         set { _itemID = value; }
      }

      [VaultForeignKey(typeof(FileNodeEntity))]
      public int NodeID
      {
         get { return _nodeID; }
         set { _nodeID = value; }
      }

      /// <summary>
      /// Points back into this same table, so one transaction can refer to a parent transaction.
      /// </summary>
      [VaultForeignKey(typeof(ItemTransactionEntity))]
      public int? ParentTransactionID
      {
         get { return _parentTransactionID; }
         set { _parentTransactionID = value; }
      }

      [VaultForeignKey(typeof(ItemRevisionEntity))]
      public int RevisionID
      {
         get { return _revisionID; }
         set { _revisionID = value; }
      }

      [VaultForeignKey(typeof(FileStateEntity))]
      public int StateID
      {
         get { return _stateID; }
         set { _stateID = value; }
      }

      /// <summary>
      /// Held as a raw Int64 rather than a DateTime; this class does no conversion.
      /// </summary>
      public Int64 TransactionDateTime
      {
         get { return _transactionDateTime; }
         set { _transactionDateTime = value; }
      }

      /// <summary>
      /// A plain int with no key attribute, so VaultEntityInfo lists it as an ordinary field,
      /// unlike TransactionID.
      /// </summary>
      public int TransactionNumber
      {
         get { return _transactionNumber; }
         set { _transactionNumber = value; }
      }

      public Int64 TransactionTimeLocal
      {
         get { return _transactionTimeLocal; }
         set { _transactionTimeLocal = value; }
      }

      [VaultForeignKey(typeof(UserEntity))]
      public int UserID
      {
         get { return _userID; }
         set { _userID = value; }
      }
      #endregion
   }
}
