namespace TellaVio.Handheld.Libs
{
    /// <summary>A row of the raw tag list: the tag, its latest signal strength and how often it was read.</summary>
    public class ScannedTag : ObservableObject
    {
        string tagID;
        public string TagID { get => tagID; set => SetProperty(ref tagID, value); }

        int rssi;
        public int RSSI { get => rssi; set => SetProperty(ref rssi, value); }

        int readCount;
        public int ReadCount { get => readCount; set => SetProperty(ref readCount, value); }
    }
}
