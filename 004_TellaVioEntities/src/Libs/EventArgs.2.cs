/*
 * Event arguments carrying two values, set once by the public constructor and read-only from
 * outside because the setters are private.
 */
using System;

namespace TellaVio.Entities.Libs
{
    public class EventArgs<TData1, TData2> : EventArgs
    {
        /// <summary>
        /// Only the static constructor uses this, so Empty holds default values for both types.
        /// </summary>
        private EventArgs() {}
        public static readonly EventArgs<TData1, TData2> Empty;

        static EventArgs()
        {
            Empty = new EventArgs<TData1, TData2>();
        }

        public EventArgs(TData1 eventData1, TData2 eventData2)
        {
            EventData1 = eventData1;
            EventData2 = eventData2;
        }

        public TData1 EventData1
        {
            get;
            private set;
        }

        public TData2 EventData2
        {
            get;
            private set;
        }
    }
}
