/*
 * Declares the handler signature for events that carry SelectingEventArgs.
 */
namespace Seagull.Librarian.LocationSetup
{
    public delegate void SelectingEventHandler(object sender, SelectingEventArgs e);

}
