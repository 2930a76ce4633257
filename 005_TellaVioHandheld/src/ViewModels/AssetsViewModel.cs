/*
 * Searches, locates and deletes assets for an asset list page. SearchAssets loads one page of
 * assets matching SearchText into Assets and sets IsBusy for the duration. Find asks
 * CommandHandler to send a find command for one asset and reports the outcome as a NotifyMessage
 * on Hub.Default. DeleteAsset removes one asset by ID through the repository. Neither Find nor
 * DeleteAsset changes the Assets list, so the shown list only reflects a deletion after
 * SearchAssets runs again. Errors are reported rather than thrown: search and find publish a
 * NotifyMessage, and delete goes to HandleException.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Constants;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Services;
using Plugin.BluetoothLE;
using PubSub;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace TellaVio.Handheld.ViewModels
{
    /// <summary>
    /// For Page: <see cref="AssetsPage"/>
    /// </summary>
    public class AssetsViewModel : ScannableViewModel
    {
        private readonly IAssetRepository assetRepository;
        private readonly CommandHandler commandHandler;
        private List<Asset> assets = new List<Asset>();
        /// <summary>
        /// Starts empty, so a SearchAssets call made before anything is typed passes an empty
        /// string to GetPaged.
        /// </summary>
        private string searchText = string.Empty;

        public List<Asset> Assets
        {
            get => assets;
            set => SetProperty(ref assets, value);
        }

        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        public ISystemSound SystemSound { get; }

        public AssetsViewModel(ScanModesViewModel scanModesViewModel, IAssetRepository assetRepository, 
            CommandHandler commandHandler, ISystemSound systemSound) : base(scanModesViewModel)
        {
            this.assetRepository = assetRepository;
            this.commandHandler = commandHandler;
            SystemSound = systemSound;
        }

        /// <summary>
        /// Sends a beep command through the command handler using the asset's ValleVikID and ReaderID.
        /// </summary>
        public async Task Find(Asset asset)
        {
            try
            {
                // Only a null result counts as failure, which is reported as no online gateway.
                // Any other returned value, whatever it holds, is announced as a successful send.
                var successful = await commandHandler.SendFind(asset.ValleVikID, asset.ReaderID);
                if (successful == null)
                {
                    Hub.Default.Publish(new NotifyMessage("Failed to find an online gateway to send command out through.", false));
                    return;
                }

                Hub.Default.Publish(new NotifyMessage("Beeper command sent successfully.", false));
                return;
            }
            catch (Exception ex)
            {
                Hub.Default.Publish(new NotifyMessage($"Got error launching find command: {ex.Message}", false));
            }
        }

        public async Task DeleteAsset(Asset asset)
        {
            try
            {
                // Delete takes many IDs, so the single ID is wrapped in an array. A null ID throws
                // InvalidOperationException, which the catch handles the same way as a repository
                // failure.
                await assetRepository.Delete(new long[] { asset.ID.Value }, Settings.TokenUsername);
            }
            catch (Exception ex)
            {
                HandleException("Got error in deleting assets", ex);
            }
        }

        public virtual async Task SearchAssets()
        {
            IsBusy = true;
            try
            {
                // Passes page 1 and Constants.MAX_ENTITY_REQUEST_SIZE as the paging arguments, so
                // only that first batch of matches reaches Assets.
                Assets = await assetRepository.GetPaged(SearchText, 1, Constants.MAX_ENTITY_REQUEST_SIZE);
            }
            catch (Exception ex)
            {
                // On failure Assets keeps its previous contents, and the exception message is
                // appended to the notification text.
                Hub.Default.Publish(new NotifyMessage($"Got error in getting assets:{ex.Message}", false));
            }
            finally
            {
                // Cleared in finally, so IsBusy is reset after both success and failure.
                IsBusy = false;
            }
        }
    }
}
