using TellaVio.Entities;

namespace TellaVio.RADS.Libs.Messages
{
    /// <summary>The reader chosen on the main window; RfidReaderModel connects to it.</summary>
    public class SetReaderMessage
    {
        public SetReaderMessage(Reader reader) { Reader = reader; }
        public Reader Reader { get; }
    }

    /// <summary>The main window is closing; RfidReaderModel stops and disconnects its reader.</summary>
    public class DisconnectReaderMessage
    {
    }

    /// <summary>"Start" or "Stop" for the reader's auto mode.</summary>
    public class ReaderActionMessage
    {
        public ReaderActionMessage(string message) { Message = message; }
        public string Message { get; }
    }

    /// <summary>A tag read by the reader that belongs to this asset.</summary>
    public class AssetReadMessage
    {
        public AssetReadMessage(Asset asset) { Asset = asset; }
        public Asset Asset { get; }
    }

    /// <summary>Text the main window shows in a message box.</summary>
    public class DisplayMessage
    {
        public DisplayMessage(string message) { Message = message; }
        public string Message { get; }
    }

    /// <summary>The card number SmartCardModel read; MainViewModel signs its user in.</summary>
    public class SmartCardReadMessage
    {
        public SmartCardReadMessage(string message) { Message = message; }
        public string Message { get; }
    }
}
