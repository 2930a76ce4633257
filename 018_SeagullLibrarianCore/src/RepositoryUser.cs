/*
 * Finds or creates the vault user record for a Windows account. GetCurrentUser gathers the current
 * identity's names and administrator role and passes the names to GetUser. GetUser looks up a
 * UserEntity matching all four names and saves a new one when none matches.
 */
using System.Security.Principal;
using Seagull.Librarian.Core.DataAccess;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core
{
   class RepositoryUser
   {
      VaultConnection _cn;
      UserEntity _entity;
      bool _isAdmin;

      #region Public Properties
      public UserEntity Entity
      {
         get { return _entity; }
      } 
      
      public bool IsAdministrator
      {
         get { return _isAdmin; }
      }
      #endregion

      #region Static Methods
      public static RepositoryUser GetCurrentUser( VaultConnection cn )
      {
         WindowsIdentity wi = WindowsIdentity.GetCurrent();
         WindowsPrincipal wp = new WindowsPrincipal(wi);

         RepositoryUser user = GetUser( cn , wi.Name , Utility.GetUserName() , 
            Utility.GetUserPrincipalName() , Utility.GetDisplayName() );
         
         // Only GetCurrentUser sets this flag; users returned directly from GetUser report false.
         user._isAdmin = wp.IsInRole(WindowsBuiltInRole.Administrator);

         return user;
      }

      public static RepositoryUser GetUser( VaultConnection cn , 
         string domainUserName, 
         string userName, 
         string userPrincipalName , 
         string displayName )
      {
         RepositoryUser user = new RepositoryUser( cn );
         user.Entity.DomainUserName = domainUserName;
         user.Entity.UserName = userName;
         user.Entity.UserPrincipalName = userPrincipalName;
         user.Entity.DisplayName = displayName;

         // A result of int.MinValue from Find means no match. The entity already carries the four
         // names, so Save stores it with them, and int.MinValue from Save raises VaultException.
         if (user.Entity.Find(UserEntity.Field.DomainUserName, UserEntity.Field.UserName , 
            UserEntity.Field.UserPrincipalName , UserEntity.Field.DisplayName) == int.MinValue)
         { 
            if (user.Entity.Save() == int.MinValue)
            {
               throw new VaultException(string.Format(Resources.ErrorUserNotSaved, domainUserName));
            }
         }
         return user;
      }
      #endregion

      #region Constructors
      /// <summary>
      /// Private, so instances come only from the static methods.
      /// </summary>
      private RepositoryUser(VaultConnection cn)
      {
         _cn = cn;
         _entity = UserEntity.Create(cn);
      }
      #endregion
   }
}
