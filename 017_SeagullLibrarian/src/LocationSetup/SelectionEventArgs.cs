namespace Seagull.Librarian.LocationSetup
{
    /// <summary>
    /// Reports a selection in SelectionEventArgs once the selection has been made.
    /// </summary>
    public delegate void SelectionEventHandler(object sender , SelectionEventArgs e);
}

namespace Seagull.Librarian.LocationSetup
{
    /// <summary>
    /// A location setting and the path it now has.
    /// </summary>
    public class SelectionEventArgs : System.EventArgs
    {
        public SelectionEventArgs(int settingId, string path)
        {
            SettingId = settingId;
            Path = path;
        }

        public int SettingId { get; private set; }

        public string Path { get; private set; }
    }
}
