/*
 * Drives the check-out screen. Asset reads from the hub and from scanner text typed into the
 * window are merged into the view model's Assets list, which holds Asset objects directly.
 * Window_Loaded subscribes to the hub, starts the reader and adds custom-field columns;
 * Window_Closed unsubscribes and stops the reader. Finalizing passes the window's User to the view
 * model's Checkout and closes only on success. Removed assets are remembered for the session so
 * that repeated reads do not add them again.
 */
using TellaVio.Client;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.RADS.Libs;
using TellaVio.RADS.Libs.Messages;
using Microsoft.Extensions.DependencyInjection;
using PubSub;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace TellaVio.RADS
{
    /// <summary>
    /// Interaction logic for CheckoutWindow.xaml
    /// </summary>
    public partial class CheckoutWindow : Window
    {
        private TellaVio.RADS.ViewModels.CheckoutViewModel viewModel;
        private List<Asset> removedList;
        private DataCache dataCache;
        /// <summary>
        /// Static, so every CheckoutWindow instance shares it and each constructor overwrites it.
        /// </summary>
        private static ConfigSettings configSettings;
        protected bool inRead;
        /// <summary>
        /// Scanner framing state: inRead is true between the prefix and the postfix, and
        /// readMessage collects the characters in between.
        /// </summary>
        protected string readMessage;
        private IAssetRepository assetRepo;
        private readonly List<CustomField> customFields;
        public CheckoutWindow(List<CustomField> customFields)
        {
            InitializeComponent();
            viewModel = MainWindow.AppServiceProvider.GetService<TellaVio.RADS.ViewModels.CheckoutViewModel>();
            dataCache = MainWindow.AppServiceProvider.GetService<DataCache>();
            configSettings = MainWindow.AppServiceProvider.GetService<ConfigSettings>();
            assetRepo = MainWindow.AppServiceProvider.GetService<IAssetRepository>();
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
            this.TextInput += new TextCompositionEventHandler(CheckoutWindow_TextInput);
            // Created before the hub subscription in the same synchronous handler, so TagRead
            // never sees it null.
            removedList = new List<Asset>();
            viewModel.Assets.Clear();
            Hub.Default.Subscribe<AssetReadMessage>(async msg => await TagRead(msg));
            Hub.Default.Publish(new ReaderActionMessage("Start"));
            viewModel.User = User;
            foreach (var field in customFields)
            {
                if (field.Display)
                {
                    var column = new DataGridTextColumn();
                    column.Header = field.Value;
                    column.FontSize = 25;
                    // Rows are Asset objects, so the binding path is the field name itself, with
                    // no "Asset." prefix as in the check-in grid.
                    column.Binding = new Binding(field.FieldName);
                    column.Width = 125;
                    dgCheckout.Columns.Add(column);
                }

            }
            await viewModel.Loaded();
        }
        private async void CheckoutWindow_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of each event counts, and the key defaults to a space when
            // the event has no text.
            char keycode = ' ';
            if (e.ControlText != null && e.ControlText.Length > 0)
            {
                keycode = e.ControlText[0];
            }
            else if (e.Text != null && e.Text.Length > 0)
            {
                keycode = e.Text[0];
            }

            // The prefix and postfix match only as single characters. Between them, every key is
            // appended and left unhandled; at the postfix, the collected text is looked up.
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
                await TagRead(new AssetReadMessage(tag));
            }
        }

        /// <summary>
        /// Off the UI thread, the method re-runs itself through Dispatcher.Invoke. TagRead contains
        /// no await, so the inner call finishes inside Invoke before it returns.
        /// </summary>
        private async Task TagRead(AssetReadMessage msg)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => TagRead(msg));
                return;
            }
            // The lock is taken on the shared DataCache instance, so any other code locking it is
            // serialized with this merge.
            lock (dataCache)
            {
                var isRemoved = removedList.Any(p => p.ID == msg.Asset.ID);
                // Deduplicates by ID: an asset already listed or removed this session is ignored,
                // so a tag that is read repeatedly appears once.
                if (!viewModel.Assets.Any(p => p.ID == msg.Asset.ID) && !isRemoved)
                {
                    if (!this.Dispatcher.CheckAccess())
                    {
                        this.Dispatcher.Invoke(() =>
                         {
                             viewModel.Assets.Add(msg.Asset);
                         });
                    }
                    else
                    {
                        viewModel.Assets.Add(msg.Asset);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the AssetReadMessage subscription and tells the reader to stop, reversing
        /// Window_Loaded.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Hub.Default.Unsubscribe<AssetReadMessage>();
            Hub.Default.Publish(new ReaderActionMessage("Stop"));
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Records the removed Asset so TagRead skips it on later reads.
            var asset = (sender as Button).DataContext as Asset;
            removedList.Add(asset);
            viewModel.Assets.Remove(asset);
        }

        private async void btnFinalizeCheckout_Click(object sender, RoutedEventArgs e)
        {
            // The window closes only when Checkout reports success; otherwise the list stays as it
            // is.
            var success = await viewModel.Checkout(User);
            if (success)
                {
                this.Visibility = Visibility.Hidden;
                this.Close();
                }
        }

        private void btnCancelCheckout_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            this.Close();
        }
    }
}
