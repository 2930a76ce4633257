/*
 * Holds one counter sample: an occurrence number, a value and the time it was added, built
 * directly or from a DataRow with Occurrence, Value and DateAdded columns.
 */
using System;
using System.Data;

namespace Seagull.Performance.CounterDataSets
{
    public class CounterRecord
    {
        public CounterRecord(long value)
        {
            Value = value;
        }

        internal CounterRecord(ulong occurrence, long value, DateTime addedDate)
        {
            this.Occurrence = occurrence;
            this.Value = value;
            this.AddedData = addedDate;
        }

        /// <summary>
        /// A null row, or a row missing any of the three columns (the DataRow indexer throws
        /// ArgumentException), yields occurrence 0, value 0 and DateTime.MinValue; a column holding
        /// another type throws InvalidCastException instead.
        /// </summary>
        internal CounterRecord(DataRow rowData)
        {
            if (rowData == null)
            {
                this.Occurrence = 0;
                this.Value = 0;
                this.AddedData = DateTime.MinValue;
            }
            else
            {
                try
                {
                    this.Occurrence = (ulong)rowData["Occurrence"];
                    this.Value = (long)rowData["Value"];
                    this.AddedData = (DateTime)rowData["DateAdded"];
                }
                catch (ArgumentException)
                {
                    this.Occurrence = 0;
                    this.Value = 0;
                    this.AddedData = DateTime.MinValue;
                }
            }
        }

        public ulong Occurrence { get; private set; }
        public long Value { get; set; }
        public DateTime AddedData { get; private set; }

    }
}
