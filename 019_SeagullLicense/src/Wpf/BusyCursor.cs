using System.Windows.Input;
using System.Windows.Threading;

namespace Seagull.Wpf
{
    public static class BusyCursor
    {
        /// <summary>
        /// Shows the wait cursor until the dispatcher is idle again, i.e. until the work that follows is done.
        /// </summary>
        public static void Wait()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                new System.Action(() => Mouse.OverrideCursor = null));
        }
    }
}
