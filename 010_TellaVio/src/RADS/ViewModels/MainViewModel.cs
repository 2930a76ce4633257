/*
 * Holds the sign-in state and the reader choice for the main window. Loaded fetches this machine's
 * readers once, reselects the saved reader, and clears any signed-in user. A user can then be
 * signed in by username and password through LoginCommand, or by card through SmartCardRead, which
 * is fed by the window's scanner input and by card messages from the hub. StartCheckout and
 * StartCheckin act as gates that check for a signed-in user before the window opens a dialog.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.RADS.Libs;
using TellaVio.RADS.Libs.Messages;
using TellaVio.RADS.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PubSub;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TellaVio.RADS.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        private readonly IReaderRepository readerRepo;
        private readonly ISysuserRepository userRepo;
        private readonly IResourceModel resourceModel;

        private Reader? _selectedReader;
        public const string SelectedReaderProperty = "SelectedReader";
        public Reader? SelectedReader
        {
            get { return _selectedReader; }
            set
            {
                _selectedReader = value;
                OnPropertyChanged(SelectedReaderProperty);

                // Publishes SetReaderMessage on every assignment, including from Loaded, so reader
                // code on the hub follows the current selection.
                Hub.Default.Publish(new SetReaderMessage(value!));
            }
        }

        private List<Reader>? _readers;
        public const string ReadersProperty = "Readers";
        public List<Reader>? Readers
        {
            get { return _readers; }
            set
            {
                _readers = value;
                OnPropertyChanged(ReadersProperty);
            }
        }


        public MainViewModel(IReaderRepository readerRepo, ISysuserRepository userRepo, IResourceModel resourceModel)
        {
            this.readerRepo = readerRepo;
            this.userRepo = userRepo;
            this.resourceModel = resourceModel;
            // SmartCardModel publishes each card it reads; a card signs its user in as a scan does.
            Hub.Default.Subscribe<SmartCardReadMessage>(async message => await SmartCardRead(message.Message));
        }

        private string _username = string.Empty;
        public string Username
        {
            get
            {
                return _username;
            }

            set
            {
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        private string _password = string.Empty;
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        private string _cardValue = string.Empty;
        public string CardValue
        {
            get
            {
                return _cardValue;
            }

            set
            {
                _cardValue = value;
                OnPropertyChanged("CardValue");
            }
        }

        private Sysuser? _currentUser;
        public Sysuser? CurrentUser
        {
            get
            {
                return _currentUser;
            }

            set
            {
                _currentUser = value;
                OnPropertyChanged("CurrentUser");
            }
        }

        public async Task Loaded()
        {
            string readerName = this.resourceModel.GetSavedReaderName();

            // Readers are fetched only while the list is null or empty, so later calls after a
            // dialog keep the current selection; an empty result makes the next call fetch again.
            if (Readers == null || Readers.Count == 0)
            {
                var readerList = await this.readerRepo.GetAllByService(Environment.MachineName);

                // Readers whose model name contains "InfinID" are left out of the list.
                Readers = readerList.Where(p => !p.ReaderModel.Contains("InfinID")).ToList();

                // SingleOrDefault throws if two readers share the saved name; when the name is not
                // found, the first reader is chosen, and with no readers the selection is left
                // unchanged.
                var selReader = Readers.SingleOrDefault(p => p.Name == readerName);

                if (selReader != null)
                {
                    SelectedReader = selReader;
                }
                else if (Readers.Count > 0)
                {
                    SelectedReader = Readers[0];
                }
            }

            // Runs on every call, which is how closing a checkout or check-in dialog signs the
            // user out.
            CurrentUser = null!;
            Username = string.Empty;
            Password = string.Empty;
            CardValue = string.Empty;
        }

        public async Task DataRead(string read)
        {
            this.CurrentUser = await this.userRepo.GetByCardId(read);
        }

        ICommand? _loginCommand;

        public ICommand LoginCommand
        {
            get
            {
                if (_loginCommand == null)
                {
                    // The command is created on first access and then reused.
                    _loginCommand = new RelayCommand(async () =>
                    {
                        // Clearing CardValue lets the same card sign in again after a password
                        // login.
                        this.CardValue = string.Empty;

                        if (string.IsNullOrWhiteSpace(this.Username) || string.IsNullOrWhiteSpace(this.Password))
                        {
                            Hub.Default.Publish(new DisplayMessage("Username and Password must have a value"));
                            return;
                        }

                        var sysuser = await this.userRepo.ValidateUsernamePassword(this.Username, this.Password);

                        this.CurrentUser = sysuser;
                    });
                }

                return _loginCommand;
            }
        }

        public bool StartCheckout()
        {
            return RequireSignedInUser();
        }

        public bool StartCheckin()
        {
            return RequireSignedInUser();
        }

        private bool RequireSignedInUser()
        {
            if (CurrentUser == null)
            {
                Hub.Default.Publish(new DisplayMessage("Please sign in first"));
                return false;
            }
            return true;
        }

        public async Task<bool> SmartCardRead(string message)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                if (CardValue == message)
                    return false;

                CardValue = message;

                // Example: a user signed in by password whose CardID is "123" scans "123";
                // CardValue becomes "123", but there is no lookup and the method returns false. A
                // different card replaces the user and clears the typed credentials.
                if (CurrentUser == null || CurrentUser.CardID != message)
                {
                    CurrentUser = await this.userRepo.GetByCardId(message);
                    Username = string.Empty;
                    Password = string.Empty;
                    return true;
                }
            }
            return false;
        }
    }
}
