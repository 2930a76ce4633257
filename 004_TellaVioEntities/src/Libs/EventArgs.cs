/*
 * Event arguments carrying one value set by the constructor; Empty is a shared per-type instance
 * whose EventData is default(TData).
 */
using System;

namespace TellaVio.Entities.Libs
{
    public class EventArgs<TData> : EventArgs
    {
        private EventArgs() {}
        public static readonly EventArgs<TData> Empty;

        static EventArgs()
        {
            Empty = new EventArgs<TData>();
        }

        public EventArgs(TData eventData)
        {
            EventData = eventData;
        }

        public TData EventData
        {
            get;
            private set;
        }
    }
}
