/*
 * Event data that carries one string, taken by the constructor and exposed afterwards through a
 * property that can also be reassigned.
 */
using System;

namespace Seagull.Framework.Serialization
{
    public class UnknownFormatEventArgs : EventArgs
    {
        public UnknownFormatEventArgs(string unknownSetting)
        {
            this.UnknownElementOrAttribute = unknownSetting;
        }

        public string UnknownElementOrAttribute
        {
            get;
            set;
        }
    }
}
