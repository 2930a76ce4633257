/*
 * Drives the check-in screen. It merges asset reads from two sources, the hub's AssetReadMessage
 * events and scanner text typed into the window, into the view model's list of CheckInAsset rows.
 * Window_Loaded subscribes to the hub, starts the reader and adds a column for each displayed
 * custom field; Window_Closed unsubscribes and stops the reader. Scanned text is framed by the
 * configured prefix and postfix characters, looked up through the asset repository, and sent down
 * the same AssetRead path as hub reads. Assets the user removes are remembered for the session.
 */
using TellaVio.Entities;
using TellaVio.RADS.Libs;
using TellaVio.RADS.Libs.Entities;
using TellaVio.RADS.Libs.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PubSub;
using TellaVio.RADS.ViewModels;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using Microsoft.Extensions.DependencyInjection;

namespace TellaVio.RADS
{
    /// <summary>
    /// Interaction logic for CheckinWindow.xaml
    /// </summary>
    public partial class CheckinWindow : Window
    {
        private CheckinViewModel viewModel;
        private IAssetRepository assetRepo;
        /// <summary>
        /// Static, so every CheckinWindow instance shares it and each constructor overwrites it.
        /// </summary>
        private static ConfigSettings configSettings;
        /// <summary>
        /// Created in Window_Loaded before the hub subscription, inside the same synchronous
        /// handler, so AssetRead never sees it null.
        /// </summary>
        private List<Asset> removedList;
        private DataCache dataCache;
        /// <summary>
        /// Scanner framing state: inRead is true between the prefix and the postfix, and
        /// readMessage collects the characters in between.
        /// </summary>
        protected bool inRead;
        protected string readMessage;
        private readonly List<CustomField> customFields;

        public CheckinWindow(List<CustomField> customFields)
        {
            InitializeComponent();
            // GetService returns null rather than throwing when a type is not registered.
            viewModel = MainWindow.AppServiceProvider.GetService<CheckinViewModel>();
            assetRepo = MainWindow.AppServiceProvider.GetService<IAssetRepository>();
            dataCache = MainWindow.AppServiceProvider.GetService<DataCache>();
            configSettings = MainWindow.AppServiceProvider.GetService<ConfigSettings>();
            this.DataContext = viewModel;
            this.customFields = customFields;
        }

        public Sysuser User
        {
            get;
            set;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.TextInput += new TextCompositionEventHandler(CheckinWindow_TextInput);
            removedList = new List<Asset>();
            viewModel.Assets.Clear();
            Hub.Default.Subscribe<AssetReadMessage>(msg => AssetRead(msg));
            Hub.Default.Publish(new ReaderActionMessage("Start"));
            viewModel.User = User;
            // Only fields with Display set get a column. Rows are CheckInAsset wrappers, so the
            // path goes through Asset: a FieldName of "Serial" binds to Asset.Serial.
            foreach (var field in customFields)
            {
                if (field.Display)
                {
                    var column = new DataGridTextColumn();
                    column.Header = field.Value;
                    column.FontSize = 25;
                    column.Binding = new Binding("Asset." + field.FieldName);
                    column.Width = 125;
                    dgCheckin.Columns.Add(column);
                }
            }
            await viewModel.Loaded();
        }

        private async void CheckinWindow_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of each event counts. The key defaults to a space when the
            // event carries neither control text nor text.
            char keycode = ' ';
            if (e.ControlText != null && e.ControlText.Length > 0)
            {
                keycode = e.ControlText[0];
            }
            else if (e.Text != null && e.Text.Length > 0)
            {
                keycode = e.Text[0];
            }

            // The key is compared as a one-character string, so the prefix and postfix match only
            // when each is configured as a single character. With prefix "[" and postfix "]",
            // typing [A12] starts a read, collects "A12" and looks it up. Only the two framing
            // keys are marked handled, so the characters between them still reach the focused
            // control.
            if (keycode.ToString() == configSettings.ScanPrefix)
            {
                inRead = true;
                readMessage = string.Empty;
                e.Handled = true;
            }
            else if (keycode.ToString() == configSettings.ScanPostfix)
            {
                inRead = false;
                await AssetScanned(readMessage);
                e.Handled = true;
            }
            else
            {
                if (inRead)
                {
                    readMessage += keycode.ToString();
                }
            }
        }

        /// <summary>
        /// Looks the scanned text up by name, then ValleVik id, then RFID tag, and keeps the first hit;
        /// unknown text is ignored.
        /// </summary>
        public async Task AssetScanned(string data)
        {
            var tag = await assetRepo.GetByName(data);
            if (tag == null)
            {
                tag = await assetRepo.GetByValleVikId(data);
            }
            if (tag == null)
            {
                tag = await assetRepo.GetByRfidTag(data);
            }
            if (tag != null)
            {
                AssetRead(new AssetReadMessage(tag));
            }
        }

        private void AssetRead(AssetReadMessage msg)
        {
            // When called from another thread, the method re-runs itself synchronously on the UI
            // thread through Dispatcher.Invoke, so removedList and viewModel.Assets are only
            // touched there.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => AssetRead(msg));
                return;
            }
            // The lock object is the DataCache from the service provider, so any other code
            // locking that same instance is serialized with this merge.
            lock (dataCache)
            {
                var isRemoved = removedList.Any(p => p.ID == msg.Asset.ID);
                var found = viewModel.Assets.FirstOrDefault(p => p.Asset.ID == msg.Asset.ID);
                // Matching is by Asset.ID. A removed asset is ignored, a row already listed is
                // marked Found, and an unknown asset is added as Found but not Expected.
                if (!isRemoved)
                {
                    if (found != null)
                    {
                        if (!this.Dispatcher.CheckAccess())
                        {
                            this.Dispatcher.Invoke(() => found.Found = true);
                        }
                        else
                        {
                            found.Found = true;
                        }
                    }
                    else
                    {
                        var checkinAsset = new CheckInAsset(msg.Asset) { Found = true, Expected = false };
                        if (!this.Dispatcher.CheckAccess())
                        {
                            this.Dispatcher.Invoke(() => viewModel.Assets.Add(checkinAsset));
                        }
                        else
                        {
                            viewModel.Assets.Add(checkinAsset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the removed asset so AssetRead skips it if it is read again.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            var asset = (sender as Button).DataContext as CheckInAsset;
            removedList.Add(asset.Asset);
            viewModel.Assets.Remove(asset);
        }

        /// <summary>
        /// Reverses Window_Loaded by dropping the AssetReadMessage subscription and telling the
        /// reader to stop.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Hub.Default.Unsubscribe<AssetReadMessage>();
            Hub.Default.Publish(new ReaderActionMessage("Stop"));
        }

        private async void btnFinalizeCheckin_Click(object sender, RoutedEventArgs e)
        {
            // The window closes only when Checkin reports success; otherwise it stays open with
            // its list intact.
            var success = await viewModel.Checkin();
            if (success)
            {
                this.Visibility = Visibility.Hidden;
                this.Close();
            }
        }

        private void btnCancelCheckin_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            this.Close();
        }
    }
}
