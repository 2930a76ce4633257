using System;

namespace TellaVio.RADS
{
    /// <summary>
    /// Extends the EventHandler class
    /// </summary>
    public static class ExtensionsForEventHandler
    {
        /// <summary>
        /// Extends the EventHandler class to provide a Thread Safe by providing a
        /// a Nullable dispatch Event Handler.
        /// </summary>
        /// <typeparam name="T">The type of EventArgs to expect in the event arguments.</typeparam>
        /// <param name="handler">The handler to be acted upon.</param>
        /// <param name="sender">The object sending the commands.</param>
        /// <param name="args">The EventArguments payload.</param>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            // Reading the handler into the parameter and invoking it with ?. means a subscriber
            // leaving between the check and the call cannot cause a null reference.
            handler?.Invoke(sender, args);
        }
    }
}
