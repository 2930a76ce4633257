/*
 * Connects one RFID reader device at a time and turns its tag reads into asset messages on the
 * default PubSub hub. The constructor subscribes to three hub messages. SetReaderMessage creates,
 * hooks and connects a device through DeviceFactory, DisconnectReaderMessage stops and disconnects
 * it, and ReaderActionMessage starts or stops auto mode. A tag ID is looked up in the asset
 * repository only the first time it is seen between a Start and a Stop, or again after a failed
 * lookup. Found assets are published as AssetReadMessage, and device and lookup failures are
 * published as DisplayMessage instead of being thrown.
 */
namespace TellaVio.RADS.Models
{
    using TellaVio.Client.Interface;
    using TellaVio.Devices.Interfaces;
    using TellaVio.Devices.Libs;
    using TellaVio.Entities;
    using TellaVio.Entities.Libs;
    using TellaVio.RADS.Libs.Messages;
    using PubSub;
    using System;
    using System.Collections.Generic;

    public class RfidReaderModel: IDisposable
    {
        private readonly IAssetRepository assetRepo;
        private Reader _reader;
        /// <summary>
        /// Tag IDs already handled since the last Start or Stop; ReaderAction clears the list.
        /// </summary>
        private List<string> seenTags = new List<string>();
        private IReader _iReader;
        private bool _initialized;
        private IResourceModel _model;

        /// <summary>
        /// constructor
        /// </summary>
        public RfidReaderModel(IResourceModel model, IAssetRepository assetRepo)
        {
            _model = model;
            this.assetRepo = assetRepo;
            Hub.Default.Subscribe<SetReaderMessage>(SetReader);
            Hub.Default.Subscribe<DisconnectReaderMessage>(DisconnectReader);
            Hub.Default.Subscribe<ReaderActionMessage>(ReaderAction);
        }

        /// <summary>
        /// Clearing _reader makes ReaderAction ignore later Start and Stop messages and lets a
        /// following SetReader with the same name connect again.
        /// </summary>
        private void DisconnectReader(DisconnectReaderMessage obj)
        {
            if (_iReader != null)
            {
                StopReader();
                _iReader.Disconnect();
                _reader = null;
            }
        }

        private void Initialize()
        {
        }

        private void InitializeReader(Reader reader)
        {
            // A null reader, or one whose Name equals the current reader's, is ignored; with no
            // current reader the old name is empty, so a first reader named "R1" passes.
            string oldReaderName = _reader == null ? string.Empty : _reader.Name;
            string newReaderName = reader == null ? string.Empty : reader.Name;
            if ((reader == null) || (oldReaderName == newReaderName))
                return;

            // disconnect from the existing reader if exists
            _reader = reader;
            // The name is saved through the resource model before any device work, so it is stored
            // even if creating or connecting the device throws.
            _model.SetSavedReaderName(reader.Name);
            // The previous device is stopped and disconnected before it is replaced.
            if (_iReader != null)
            {
                StopReader();
                _iReader.Disconnect();
            }

            // create a new one and initialize it
            _iReader = DeviceFactory.CreateReader(_reader);

            // Handlers are attached before Connect, so they see any result the device reports from
            // that call.
            _iReader.Connected += _iReader_OnConnect;
            _iReader.Disconnected += _iReader_OnDisconnect;
            _iReader.NewTags += _iReader_NewTags;
            _iReader.Connect();
            _initialized = true;
        }

        private void _iReader_OnDisconnect(IDevice device)
        {
            // Only Connected and Disconnected are detached; NewTags stays attached, and any
            // exception while detaching is ignored.
            _initialized = false;

            // remove track events
            try
            {
                if (_iReader != null)
                {
                    _iReader.Disconnected -= _iReader_OnDisconnect;
                    _iReader.Connected -= _iReader_OnConnect;
                }
            }
            catch (Exception)
            {
            }
        }

        private void CheckSettings()
        {
            if (!_initialized || _iReader == null)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Each lookup is awaited in turn, and repository exceptions are caught per tag.
        /// </summary>
        private async void _iReader_NewTags(IReader reader, TagObservation[] readTag)
        {
            foreach (TagObservation tag in readTag)
            {
                if (!this.seenTags.Contains(tag.TagID))
                {
                    // The ID is recorded before the await, so a repeat read that arrives while the
                    // lookup is pending is skipped. An unknown tag, where the lookup returns null,
                    // stays recorded and is not looked up again.
                    this.seenTags.Add(tag.TagID);
                    try
                    {
                        Asset asset = await assetRepo.GetByRfidTag(tag.TagID);
                        if (asset != null)
                        {
                            Hub.Default.Publish(new AssetReadMessage(asset));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Removing the ID after a failed lookup lets the next read of that tag
                        // retry it.
                        this.seenTags.Remove(tag.TagID);
                        Hub.Default.Publish<DisplayMessage>(new DisplayMessage("RFID Reader asset lookup Error- " + ex.Message));
                    }
                }
            }
        }

        private void _iReader_OnConnect(IDevice device, bool success, string reason)
        {
            // A successful connect publishes nothing; only failures reach the display, together
            // with the device's reason.
            if (!success)
                Hub.Default.Publish<DisplayMessage>(new DisplayMessage($"Error message from reader while trying to connect: {reason}"));
        }

        public void ReaderAction(ReaderActionMessage message)
        {
            if (_reader == null)
                return;

            // Only the exact strings "Start" and "Stop" act, and both clear the seen tags first,
            // so tags read earlier are reported again.
            if (message.Message == "Start")
            {
                this.seenTags.Clear();
                StartReader();
            }
            else if (message.Message == "Stop")
            {
                this.seenTags.Clear();
                StopReader();
            }
        }
        public void SetReader(SetReaderMessage message)
        {
            InitializeReader(message.Reader);
        }

        private void StartReader()
        {
            CheckSettings();
            try
            {
                _iReader.StartAutoMode();
            }
            catch (Exception ex)
            {
                Hub.Default.Publish<DisplayMessage>(new DisplayMessage("RFID Reader StartAutoMode Error- " + ex.Message));
            }
        }

        private void StopReader()
        {
            CheckSettings();
            try
            {
                _iReader.StopAutoMode();
            }
            catch (Exception ex)
            {
                Hub.Default.Publish<DisplayMessage>(new DisplayMessage("RFID Reader StopAutoMode Error- " + ex.Message));
            }
        }

        /// <summary>
        /// Stops auto mode on the current device and publishes any failure rather than throwing.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_iReader != null)
                    _iReader.StopAutoMode();
            }
            catch(Exception ex)
            {
                Hub.Default.Publish<DisplayMessage>(new DisplayMessage("RFID Reader Dispose Error- " + ex.Message));
            }
        }
    }
}
