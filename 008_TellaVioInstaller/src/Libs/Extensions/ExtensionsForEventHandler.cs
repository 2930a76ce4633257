/*
 * Adds a Raise extension that calls an EventHandler<T> with a sender and arguments, and does
 * nothing when the handler is null.
 */
using System;

namespace TellaVio.Installer.Libs.Extensions
{
    public static class ExtensionsForEventHandler
    {
        public static void Raise<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            EventHandler<T> evt = handler;
            if (evt != null)
                evt(sender, args);
        }
    }
}
