/*
 * Event arguments carrying three values fixed at construction; the private setters keep them
 * unchanged after the constructor runs.
 */
using System;

namespace TellaVio.Entities.Libs
{
    public class EventArgs<TData1, TData2, TData3> : EventArgs
    {
        private EventArgs() {}
        /// <summary>
        /// One shared instance per closed generic type, built by the static constructor; its three
        /// properties hold type defaults, such as null or 0.
        /// </summary>
        public static readonly EventArgs<TData1, TData2, TData3> Empty;

        static EventArgs()
        {
            Empty = new EventArgs<TData1, TData2, TData3>();
        }

        public EventArgs(TData1 eventData1, TData2 eventData2, TData3 eventData3)
        {
            EventData1 = eventData1;
            EventData2 = eventData2;
            EventData3 = eventData3;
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
    }
}
