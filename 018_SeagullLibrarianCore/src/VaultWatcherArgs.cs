/*
 * Carries the event data that VaultWatcher raises. Each of the three constructors fills a
 * different set of values: a file transaction with its comment, a folder add or delete with no
 * comment, or an error message alone. VaultWatcherRenameArgs adds the previous path of a renamed
 * file.
 */
using System;

namespace Seagull.Librarian.Core
{
    public class VaultWatcherArgs : EventArgs
    {
        /// <summary>
        /// Gets the concerned <see cref="T:VaultItem"></see> of the vault watcher.
        /// </summary>
        public VaultItem Item
        {
            get { return m_vaultItem; }
        }

        public TransactionType TypeOfTransaction
        {
            get { return m_transactionType; }
        }

        public string Message
        {
            get { return m_message; }
        }

        public string Path
        {
            get { return m_path; }
        }

        public VaultWatcherArgs(VaultItem item, string path, TransactionType action, string comment)
        {
            m_vaultItem = item;
            m_path = path;
            m_transactionType = action;
            m_message = comment;
        }

        /// <summary>
        /// Message stays null because folder events carry no comment.
        /// </summary>
        public VaultWatcherArgs(VaultItem folder, string path, TransactionType action)
        {
            m_path = path;
            m_vaultItem = folder;
            m_transactionType = action;
        }

        /// <summary>
        /// Item and Path stay null here, and TypeOfTransaction keeps the enum default.
        /// </summary>
        public VaultWatcherArgs(string message)
        {
            m_message = message;
        }

        private VaultItem m_vaultItem;
        private TransactionType m_transactionType;
        private string m_message;
        private string m_path;
    }

    public class VaultWatcherRenameArgs : VaultWatcherArgs
    {
        public string OldPath
        {
            get { return m_oldPath; }
            set { m_oldPath = value; }
        }

        /// <summary>
        /// The new path goes to Path. VaultWatcher passes String.Empty as the old name when the
        /// file history has fewer than two entries.
        /// </summary>
        public VaultWatcherRenameArgs(VaultItem file, string newFileName, string oldFileName, TransactionType action, string comment) : base(file, newFileName, action, comment)
        {
            m_oldPath = oldFileName;
        }

        private string m_oldPath;
    }
}
