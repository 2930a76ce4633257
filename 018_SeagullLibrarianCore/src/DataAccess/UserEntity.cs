/*
 * Holds one user's identity data, a numeric ID and four name strings, as an entity bound by
 * attribute to the LibUsers table, with UserID marked as its primary key.
 */
namespace Seagull.Librarian.Core.DataAccess
{
    [VaultTable( "LibUsers" )]
    internal class UserEntity : GenericEntity<UserEntity>
    {
        // Member variables
        private int _userID;
        /// <summary>
        /// The string fields stay null until set, and the setters store values as given, without
        /// checks or trimming.
        /// </summary>
        private string _domainUserName;
        private string _userName;
        private string _displayName;
        private string _userPrincipalName;

        /// <summary>
        /// Each constant spells out the name of the matching property, so a property rename needs
        /// its constant changed to match.
        /// </summary>
        public class Field
        {
            public const string UserID = "UserID";
            public const string DomainUserName = "DomainUserName";
            public const string UserName = "UserName";
            public const string DisplayName = "DisplayName";
            public const string UserPrincipalName = "UserPrincipalName";
        }

        // Properties
        [VaultPrimaryKey]
        public int UserID
        {
            set { _userID = value; }
            get { return _userID; }
        }

        public string DomainUserName
        {
            set { _domainUserName = value; }
            get { return _domainUserName; }
        }

        public string UserName
        {
            set { _userName = value; }
            get { return _userName; }
        }

        public string DisplayName
        {
            set { _displayName = value; }
            get { return _displayName; }
        }

        public string UserPrincipalName
        {
            set { _userPrincipalName = value; }
            get { return _userPrincipalName; }
        }
    }
}
