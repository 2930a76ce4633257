using Seagull.Framework.Extensions;
using System.Threading;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Detects other running instances through a machine-wide named event.
    /// </summary>
    public class SingleInstanceUtility
    {
        #region Public Methods

        /// <summary>
        /// Gets a value indicating whether the current application is the first instance of this application on a particular machine at any moment.
        /// </summary>
        /// <param name="appId">
        /// The application ID.
        /// </param>
        /// <returns>
        /// <c>true</c> if the current application is first instance; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// The method creates a named event wait handle.
        /// If an event with the provided name already exists, the application instance is not the first, but some other instance of the same application running on this machine.
        /// Otherwise, the app is the first and the newly created event "publishes" its exclusivity to the clients.
        /// </remarks>
        public bool IsFirstOrOnlyInstance(string appId)
        {
            // The handle is kept in WaitHandle so the named event stays alive; if it is disposed
            // or collected, a later instance would see itself as first.
            bool firstInstance;

            // Create a named event wait handle with the provided name.
            WaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, appId, out firstInstance);

            // Return the result of inspection.
            return firstInstance;
        }

        /// <summary>
        /// Gets a value indicating whether other instances of the current application exist on a particular machine at the moment.
        /// </summary>
        /// <param name="appId">
        /// The application ID.
        /// </param>
        /// <returns>
        /// <c>true</c> if the current application have other instances on the machine; otherwise, <c>false</c>.
        /// </returns>
        public bool OtherInstancesExist(string appId)
        {
            // Return the result of lookup for other instances.
            return !IsFirstOrOnlyInstance(appId);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets Wait Handle
        /// </summary>
        public EventWaitHandle WaitHandle
        {
            // Each call replaces the previously stored handle, so calling twice with the same id
            // in one process reports not-first on the second call.
            get; set;
        }

        #endregion
    }
}
