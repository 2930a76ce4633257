// Stand-in for CSLibrary, the CS108 reader's SDK (a device; not available here). It keeps the
// settings the app gives the reader and the running operation, and hands on what the device sends:
// the device side calls TagRead, BarcodeDecoded and KeyEvent, which raise the SDK's events.
using System;
using System.Threading.Tasks;
using CSLibrary.Barcode;
using CSLibrary.Constants;
using CSLibrary.Events;
using CSLibrary.Notification;
using CSLibrary.Structures;
using Plugin.BLE.Abstractions.Contracts;

namespace CSLibrary
{
    public class HighLevelInterface
    {
        public RFIDReader rfid { get; } = new RFIDReader();
        public BarcodeReader barcode { get; } = new BarcodeReader();
        public NotificationControl notification { get; } = new NotificationControl();
        public IDevice Device { get; private set; }
        IAdapter adapter;

        /// <summary>The reader interface connected to the device, through which the device side (the host) reaches it.</summary>
        public static HighLevelInterface ConnectedTo(IDevice device) { lock (connections) return connections.Find(c => c.Device == device); }
        static readonly System.Collections.Generic.List<HighLevelInterface> connections = new System.Collections.Generic.List<HighLevelInterface>();

        public async Task ConnectAsync(IAdapter adapter, IDevice device)
        {
            await adapter.ConnectToDeviceAsync(device);
            this.adapter = adapter;
            Device = device;
            lock (connections) connections.Add(this);
            barcode.state = BarcodeReader.STATE.READY;
        }

        public async Task DisconnectAsync()
        {
            rfid.StopOperation();
            if (adapter != null && Device != null)
                await adapter.DisconnectDeviceAsync(Device);
            lock (connections) connections.Remove(this);
            Device = null;
            barcode.state = BarcodeReader.STATE.NOT_INITIALIZE;
        }
    }

    public class RFIDReader
    {
        public ReaderOptions Options { get; } = new ReaderOptions();
        public Operation? CurrentOperation { get; private set; }
        public RadioOperationMode OperationMode { get; private set; }
        public uint PowerLevel { get; private set; }
        public uint LinkProfile { get; private set; }
        public uint InventoryTimeDelay { get; private set; }
        public uint InventoryCycleDelay { get; private set; }
        public uint InventoryDuration { get; private set; }
        public TagGroup TagGroup { get; private set; }
        public SingulationAlgorithm Algorithm { get; private set; }
        public DynamicQParms DynamicQParms { get; private set; }
        public FixedQParms FixedQParms { get; private set; }

        public event EventHandler<OnAsyncCallbackEventArgs> OnAsyncCallback;
        public event EventHandler<OnStateChangedEventArgs> OnStateChanged;

        public void SetPowerLevel(uint level) => PowerLevel = level;
        /// <summary>
        /// Empty body: the port count and both arrays are ignored and nothing is stored, so no
        /// property shows them, whereas the SDK sends the power sequence to the reader.
        /// </summary>
        public void SetPowerSequencing(int numberOfPower, uint[] port = null, uint[] powerLevel = null) { }
        public void SetCurrentLinkProfile(uint profile) => LinkProfile = profile;
        public void SetOperationMode(RadioOperationMode mode) => OperationMode = mode;
        public void SetInventoryTimeDelay(uint ms) => InventoryTimeDelay = ms;
        public void SetInventoryCycleDelay(uint ms) => InventoryCycleDelay = ms;
        public void SetInventoryDuration(uint ms) => InventoryDuration = ms;
        public void SetTagGroup(TagGroup group) => TagGroup = group;
        public void SetCurrentSingulationAlgorithm(SingulationAlgorithm algorithm) => Algorithm = algorithm;
        public void SetDynamicQParms(DynamicQParms parms) => DynamicQParms = parms;
        public void SetFixedQParms(FixedQParms parms) => FixedQParms = parms;
        public void CancelAllSelectCriteria() => Options.TagSelected.flags = SelectMaskFlags.DISABLE_ALL;

        public void StartOperation(Operation operation)
        {
            CurrentOperation = operation;
            OnStateChanged?.Invoke(this, new OnStateChangedEventArgs(RFState.BUSY));
        }

        public void StopOperation()
        {
            if (CurrentOperation == null) return;
            CurrentOperation = null;
            OnStateChanged?.Invoke(this, new OnStateChangedEventArgs(RFState.IDLE));
        }

        /// <summary>The reader saw a tag: reported while an operation runs, and only a tag matching the selected EPC mask when one is set.</summary>
        public void TagRead(string epc, float rssi)
        {
            if (CurrentOperation == null) return;
            var selected = Options.TagSelected;
            // The bank, epcMaskOffset and epcMaskLength are not consulted here; the mask only has
            // to be a case-insensitive hex prefix of the EPC string, whereas the reader applies
            // the select mask to the chosen bank at the given bit offset and length.
            if (selected.flags == SelectMaskFlags.ENABLE && selected.epcMask != null && !epc.StartsWith(selected.epcMask.ToString(), StringComparison.OrdinalIgnoreCase))
                return;
            OnAsyncCallback?.Invoke(this, new OnAsyncCallbackEventArgs(new TagCallbackInfo { epc = new S_EPC(epc), rssi = rssi }));
        }
    }

    public class ReaderOptions
    {
        public TagSelectedParms TagSelected { get; } = new TagSelectedParms();
        public TagRangingParms TagRanging { get; } = new TagRangingParms();
    }

    public class TagSelectedParms
    {
        public SelectMaskFlags flags;
        public MemoryBank bank;
        public S_MASK epcMask;
        public uint epcMaskOffset;
        public uint epcMaskLength;
    }

    public class TagRangingParms
    {
        public SelectFlags flags;
        public uint multibanks;
        public bool compactmode;
    }
}

namespace CSLibrary.Constants
{
    public enum Operation { TAG_INVENTORY, TAG_RANGING, TAG_SEARCHING, TAG_SELECT_TEST, TAG_SINGULATION, TAG_SEEK, INVENTORY }
    public enum RadioOperationMode { CONTINUOUS, NONCONTINUOUS }
    public enum SingulationAlgorithm { FIXEDQ, DYNAMICQ }
    public enum MemoryBank { RESERVED, EPC, TID, USER }
    public enum SelectMaskFlags { DISABLE_ALL, ENABLE }
    public enum SelectFlags { NONE, SELECT }
    public enum Selected { ALL, DEASSERTED, ASSERTED }
    public enum Session { S0, S1, S2, S3 }
    public enum SessionTarget { A, B }
    public enum RegionCode { UNKNOWN, FCC, ETSI, JP }
    public enum RFState { IDLE, BUSY }
}

namespace CSLibrary.Structures
{
    using CSLibrary.Constants;

    public class S_MASK
    {
        readonly string hex;
        public S_MASK(string hex) { this.hex = hex; }
        public override string ToString() => hex;
    }

    public class S_EPC
    {
        readonly string hex;
        public S_EPC(string hex) { this.hex = hex; }
        public override string ToString() => hex;
    }

    public class TagGroup
    {
        public TagGroup(Selected selected, Session session, SessionTarget target) { this.selected = selected; this.session = session; this.target = target; }
        public Selected selected;
        public Session session;
        public SessionTarget target;
    }

    public class DynamicQParms
    {
        public uint minQValue, startQValue, maxQValue, toggleTarget, thresholdMultiplier, retryCount;
    }

    public class FixedQParms
    {
        public uint qValue, retryCount, toggleTarget, repeatUntilNoTags;
    }

    public class TagCallbackInfo
    {
        public S_EPC epc;
        public float rssi;
    }
}

namespace CSLibrary.Events
{
    using CSLibrary.Constants;
    using CSLibrary.Structures;

    public class OnAsyncCallbackEventArgs : EventArgs
    {
        public OnAsyncCallbackEventArgs(TagCallbackInfo info) { this.info = info; }
        public TagCallbackInfo info;
    }

    public class OnStateChangedEventArgs : EventArgs
    {
        public OnStateChangedEventArgs(RFState state) { this.state = state; }
        public RFState state;
    }
}

namespace CSLibrary.Barcode
{
    using CSLibrary.Barcode.Constants;
    using CSLibrary.Barcode.Structures;

    public class BarcodeReader
    {
        public enum STATE { NOT_INITIALIZE, READY, BUSY }

        public STATE state = STATE.NOT_INITIALIZE;
        public event EventHandler<BarcodeEventArgs> OnCapturedNotify;

        public void Start() { if (state == STATE.READY) state = STATE.BUSY; }
        public void Stop() { if (state == STATE.BUSY) state = STATE.READY; }

        /// <summary>The module decoded a barcode: reported while scanning.</summary>
        public void BarcodeDecoded(string data)
        {
            if (state != STATE.BUSY) return;
            OnCapturedNotify?.Invoke(this, new BarcodeEventArgs(MessageType.DECODE_DATA, new DecodeMessage { pchMessage = data }));
        }
    }

    public class BarcodeEventArgs : EventArgs
    {
        public BarcodeEventArgs(MessageType messageType, object message) { MessageType = messageType; Message = message; }
        public MessageType MessageType { get; }
        public object Message { get; }
    }
}

namespace CSLibrary.Barcode.Constants
{
    public enum MessageType { DECODE_DATA, ERR_MSG }
}

namespace CSLibrary.Barcode.Structures
{
    public class DecodeMessage
    {
        public string pchMessage;
    }
}

namespace CSLibrary.Notification
{
    public enum Key { KeyTriggerDown }

    public class HotKeyEventArgs : EventArgs
    {
        public HotKeyEventArgs(Key keyCode, bool keyDown) { KeyCode = keyCode; KeyDown = keyDown; }
        public Key KeyCode { get; }
        public bool KeyDown { get; }
    }

    public class NotificationControl
    {
        public event EventHandler<HotKeyEventArgs> OnKeyEvent;

        /// <summary>A key on the reader was pressed or released.</summary>
        public void KeyEvent(Key key, bool down) => OnKeyEvent?.Invoke(this, new HotKeyEventArgs(key, down));
    }
}
