/*
 * Turns lists of repository nodes, transactions or revisions into VaultItem lists, and looks up
 * client and user IDs for a connection. Each public Build overload first calls the DoBatching
 * overload for its input type. That method scans the requested properties and bulk-loads only the
 * related data they need, such as items, head revisions, child revisions, transactions or actions.
 * The per-element Build calls then run in the loop that follows. RepositorySupport finds or
 * creates a client record by computer name and reads user IDs from RepositoryUser.
 */
using System.Collections; using System.Collections.Generic;
using System; using System.Data; using System.Data.SqlClient; using Seagull.Framework; using D = Seagull.Librarian.Core.DataAccess; using FW = Seagull.Librarian.Core.Filter;
using System.Diagnostics; using WC = System.ComponentModel; using System.Reflection;
namespace Seagull.Librarian.Core
{
	internal class VaultItemProcessBuilder : VaultItemBuilder
	{
		public VaultItemProcessBuilder(IEnumerable<VaultItem.Property> requested): base(requested) { }
		/// <summary>Build vault items for the locations that pass the filters.</summary>
		public List<VaultItem> Build(IList<RepositoryNode> locations, FW.Test fileFilter, FW.Test folderFilter)
		{
			DoBatching(locations); List<VaultItem> result = new List<VaultItem>();
			foreach (var item in locations)
			{
				// A directory is built only when the folder filter returns Allow, and any other
				// result drops it. Files go to the file filter below.
				if (item.Entity.IsDirectory && folderFilter.test(item) == FW.TestResult.Allow) result.Add(Build(item));
				else if (!item.Entity.IsDirectory)
				{
					var fileFilterResult = fileFilter.test(item);
					// A result other than Deny, Allow or Published matches no case, so the file is
					// skipped just as with Deny.
					switch (fileFilterResult)
					{
						case FW.TestResult.Deny:
							continue;
						case FW.TestResult.Allow:
							// Allow builds from the revision that GetRevision returns for -1. A
							// null revision adds nothing, so the result can be shorter than the
							// input.
							var revisionA = RepositoryRevision.GetRevision(item.Item, -1);
							if (revisionA != null) result.Add(Build(revisionA));
							break;
						case FW.TestResult.Published:
							// Published builds from the last published revision instead, and it is
							// likewise skipped when that revision is null.
							var revisionP = item.Item.GetLastPublishedRevision();
							if (revisionP != null) result.Add(Build(revisionP));
							break;
					}
				}
			}
			return result;
		}
		public List<VaultItem> Build(IList<RepositoryTransaction> transactions)
		{
			// The result has one item per transaction, in input order.
			DoBatching(transactions); List<VaultItem> result = new List<VaultItem>();
			foreach (var transaction in transactions)
			{
                VaultItem item = Build(transaction);
                result.Add(item);
			}
			return result;
		}
		public List<VaultItem> Build(IList<RepositoryRevision> revisions)
		{
            // The result has one item per revision, in input order.
            DoBatching(revisions); List<VaultItem> result = new List<VaultItem>();
			foreach (var revision in revisions)
			{
				VaultItem item = Build(revision);
				result.Add(item);
			}
			return result;
		}
		//核心：计算需要的属性，预先获取关联数据
		private void DoBatching(IList<RepositoryNode> locations)
		{
            // Batching is skipped unless at least one node is a visible non-directory. For
            // example, a list holding only folders returns here without loading anything.
            bool anyVisible = false;
            foreach (var node in locations) if (!node.Entity.IsDirectory && node.Entity.IsVisible) { anyVisible = true; break; }
            if (!anyVisible) return;
			// The item flag is set by every case that sets another flag, so history and
			// transaction loading are only reached through the item check below.
			bool item = false, history = false; bool draft = false , revTran = false, transaction = false;
            foreach (var attr in _requested)
            {
                switch (attr)
                {
                    case VaultItem.Property.CreatedTime: case VaultItem.Property.ItemID:
                        item = true;
                        break;
                    case VaultItem.Property.ModifiedTime: case VaultItem.Property.Comment:
                    case VaultItem.Property.DomainUserName: case VaultItem.Property.UserName: case VaultItem.Property.UserDisplayName: case VaultItem.Property.UserPrincipalName:
                    case VaultItem.Property.Computer:
                    case VaultItem.Property.Transaction: case VaultItem.Property.TransactionID: case VaultItem.Property.TransactionType: case VaultItem.Property.TransactionPath:
                    case VaultItem.Property.Action:
						item = true; transaction = true;
                        break;
                    case VaultItem.Property.Revision: case VaultItem.Property.HeadRevision:
                    case VaultItem.Property.LastWriteTime: case VaultItem.Property.Size: case VaultItem.Property.Bytes: case VaultItem.Property.Preview:
					case VaultItem.Property.State: case VaultItem.Property.IsPublished: 
                        item = true; history = true;
                        break;
					case VaultItem.Property.IsInDraft:
						item = true;history = true;draft = true;
						break;
					case VaultItem.Property.RevisionTransaction:
						item = true; history = true; revTran = true;
						break;
					// Name, Path, IsDirectory and ConnectionString set no flag and so trigger no
					// preload.
					case VaultItem.Property.Name:break;
					case VaultItem.Property.Path: break;
					case VaultItem.Property.IsDirectory: break;
					
					case VaultItem.Property.ConnectionString: break;
                    default: break;
                }
            }
			// For example, if only Name and Path were requested, item stays false and no data is
			// loaded.
			if (!item) return;
			// Items are fetched for the whole location list, directories included. Later loads in
			// this method take these items as input.
			var items = RepositoryNode.GetItems(locations);
			if (history)
			{
				// Head revisions must be loaded first because the child-revision and transaction
				// loads take them as input.
				var revisions = RepositoryItem.GetHeadRevisions(items);
				if (draft) RepositoryRevision.GetChildRevisions(revisions);
				if (revTran) RepositoryRevision.GetTransactions(revisions);
			}
			// The last transactions come from the items, independently of whether history was
			// loaded.
			if (transaction) RepositoryItem.GetLastTransactions(items);
		}
		private void DoBatching(IList<RepositoryTransaction> transactions)
		{
			// For transactions, revision-based properties need the transactions' revisions, and
			// RevisionTransaction also needs those revisions' transactions.
			bool revision = false, revTran = false, action = false;
			foreach (var attr in _requested)
			{
				switch (attr)
				{
					case VaultItem.Property.Revision:
					case VaultItem.Property.HeadRevision:
					case VaultItem.Property.LastWriteTime: case VaultItem.Property.Size: case VaultItem.Property.Bytes: case VaultItem.Property.Preview:
					case VaultItem.Property.State: case VaultItem.Property.IsPublished:
						revision = true;
						break;
					case VaultItem.Property.RevisionTransaction:
						revision = true;revTran = true;
						break;
					case VaultItem.Property.TransactionType: case VaultItem.Property.Action:
                        action = true;
                        break;
					case VaultItem.Property.Name: break;
					case VaultItem.Property.Path: break;
					case VaultItem.Property.IsDirectory: break;
					case VaultItem.Property.ItemID: break;
					case VaultItem.Property.IsInDraft: break;
					case VaultItem.Property.ConnectionString: break;
					default:break;
				}
			}
			if (revision)
			{
				var revisions = RepositoryTransaction.GetRevisions(transactions);
                // This load runs on the revisions returned just above, so it depends on the
                // revision load preceding it.
                if (revTran) RepositoryRevision.GetTransactions(revisions);
			}
			// Actions are loaded only for TransactionType and Action, whether or not revisions
			// were loaded.
			if (action) RepositoryTransaction.GetActions(transactions);
		}
		private void DoBatching(IList<RepositoryRevision> revisions)
		{
			// For revisions, most transaction-related properties, including IsInDraft and
			// RevisionTransaction, need the revisions' transactions. TransactionType and Action
			// also need those transactions' actions.
			bool transaction = false,action = false;
			foreach (var attr in _requested)
			{
				switch (attr)
				{
					case VaultItem.Property.ModifiedTime:
					case VaultItem.Property.Comment:
					case VaultItem.Property.DomainUserName: case VaultItem.Property.UserName: case VaultItem.Property.UserDisplayName: case VaultItem.Property.UserPrincipalName:
					case VaultItem.Property.Computer:
					case VaultItem.Property.Transaction: case VaultItem.Property.TransactionID: case VaultItem.Property.TransactionPath:
					case VaultItem.Property.RevisionTransaction:
					case VaultItem.Property.IsInDraft:
						transaction = true;
						break;
					case VaultItem.Property.TransactionType :case VaultItem.Property.Action:
						transaction = true;action = true;
						break;
					case VaultItem.Property.Name: break;
					case VaultItem.Property.Path: break;
					case VaultItem.Property.IsDirectory: break;
					case VaultItem.Property.Revision: break;
					case VaultItem.Property.HeadRevision: break;
					case VaultItem.Property.ConnectionString:break;
					default:break;
				}
			}
			if (transaction)
			{
				// The transactions returned here are the input to GetActions, so actions can only
				// load after this call.
				var transactions = RepositoryRevision.GetTransactions(revisions);
				if (action) RepositoryTransaction.GetActions(transactions);
			}
		}
    }
	//系统支持
	internal class RepositorySupport
	{
        /// <summary>Get ClientID</summary>
        public static int GetClientID(D.VaultConnection cn)
		{
			// Uses the local machine's name from Dns.GetHostName as the client name.
			return GetClientID(cn, System.Net.Dns.GetHostName());
		}
		/// <summary>Get ClientID</summary>
		/// <param name="cn">Data access</param>
		/// <param name="name">Computer name</param>
        public static int GetClientID(D.VaultConnection cn, string name)
        {
            D.ClientEntity entity = DataAccess.GenericEntity<D.ClientEntity>.Create(cn);
            entity.Name = name;
            // Find compares on the Name column only and returns int.MinValue when no match exists.
            // In that case the entity is saved as a new client.
            if (entity.Find(new string[] { "Name" }) == int.MinValue) // 没有找到制定的客户端信息则添加之
            {
                // A Save result of int.MinValue throws a VaultException. Otherwise the ClientID of
                // the found or newly saved record is returned, so a second call with the same name
                // finds the record saved by the first.
                if (entity.Save() == int.MinValue) // 如果保存失败则提示错误
                    throw new VaultException(Properties.Resources.ErrorClientNotSaved);
            }
            return entity.ClientID;
		}
        /// <summary>Get UserID</summary>
        public static int GetUserID(D.VaultConnection cn)
        {
			// Resolves the connection's current user and returns its UserID.
			return RepositoryUser.GetCurrentUser(cn).Entity.UserID;
        }
        /// <summary>Get UserID</summary>
        public static int GetUserID(D.VaultConnection cn, string domainUserName, string userName, string userPrincipalName, string displayName)
		{
			// Looks the user up by the four supplied name forms and returns the UserID of the
			// RepositoryUser that GetUser returns.
			return RepositoryUser.GetUser(cn, domainUserName, userName, userPrincipalName, displayName).Entity.UserID;
		}
	}
}
