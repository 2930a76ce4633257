/*
 * Event arguments holding five values; the public constructor sets EventData1 to EventData5 in
 * parameter order, and nothing outside the class can change them afterwards.
 */
using System;

namespace TellaVio.Entities.Libs
{
    public class EventArgs<TData1, TData2, TData3, TData4, TData5> : EventArgs
    {
        /// <summary>
        /// Private, so the only parameterless instance is Empty, which the static constructor
        /// builds once per type-argument combination.
        /// </summary>
        private EventArgs() {}
        public static readonly EventArgs<TData1, TData2, TData3, TData4, TData5> Empty;

        static EventArgs()
        {
            Empty = new EventArgs<TData1, TData2, TData3, TData4, TData5>();
        }

        /// <summary>
        /// Values are stored as passed, with no null checks, so a null argument shows up as a null
        /// property.
        /// </summary>
        public EventArgs(TData1 eventData1, TData2 eventData2, TData3 eventData3, TData4 eventData4, TData5 eventData5)
        {
            EventData1 = eventData1;
            EventData2 = eventData2;
            EventData3 = eventData3;
            EventData4 = eventData4;
            EventData5 = eventData5;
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

        public TData3 EventData3
        {
            get;
            private set;
        }

        public TData4 EventData4
        {
            get;
            private set;
        }

        public TData5 EventData5
        {
            get;
            private set;
        }
    }

}
