namespace Seagull.Librarian.LocationSetup
{
    /// <summary>
    /// Reports a selection in SelectionEventArgs once the selection has been made.
    /// </summary>
    public delegate void SelectionEventHandler(object sender , SelectionEventArgs e);
}
