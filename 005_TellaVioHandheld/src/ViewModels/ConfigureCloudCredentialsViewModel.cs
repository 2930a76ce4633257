/*
 * Backs a credentials form. The constructor sets the title and prefills the cloud address and
 * username from Settings, while the password starts unset and is only held here. Each property
 * raises change notifications through SetProperty so bound fields update.
 */
using TellaVio.Client.Interface;
using TellaVio.Handheld.Libs;

namespace TellaVio.Handheld.ViewModels
{
    public class ConfigureCloudCredentialsViewModel : BaseViewModel
    {
        string cloudAddress;
        string username;
        string password;
      

        public ConfigureCloudCredentialsViewModel()
        {
            Title = "TellaVio Credentials";
            CloudAddress = Settings.CloudAddress;
            Username = Settings.TokenUsername;
        }


        public string CloudAddress
        {
            get { return cloudAddress; }
            set { SetProperty(ref cloudAddress, value); }
        }

        public string Username
        {
            get { return username; }
            set { SetProperty(ref username, value); }
        }

        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }



    }
}
