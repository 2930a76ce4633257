using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Seagull.Performance.CounterDataSets
{
    /// <summary>
    /// The recorded values of one counter: a table of rows (Occurrence, Value, DateAdded), numbered
    /// from 1 in the order they are added.
    /// </summary>
    public class CounterDataSet : DataSet
    {
        private readonly DataTable _table;
        private ulong _occurrence;

        public CounterDataSet(string counterName)
            : base(counterName)
        {
            this.CounterName = counterName;
            _table = this.Tables.Add(counterName);
            _table.Columns.Add("Occurrence", typeof(ulong));
            _table.Columns.Add("Value", typeof(long));
            _table.Columns.Add("DateAdded", typeof(DateTime));
        }

        public string CounterName { get; private set; }

        public int Count
        {
            get { lock (_table) return _table.Rows.Count; }
        }

        /// <summary>
        /// Records a value and returns its record.
        /// </summary>
        public CounterRecord AddRecord(long value)
        {
            lock (_table)
            {
                var record = new CounterRecord(++_occurrence, value, DateTime.UtcNow);
                _table.Rows.Add(record.Occurrence, record.Value, record.AddedData);
                return record;
            }
        }

        public List<CounterRecord> GetRecords()
        {
            lock (_table)
                return _table.Rows.Cast<DataRow>().Select(row => new CounterRecord(row)).ToList();
        }

        /// <summary>
        /// Average of the recorded values; 0 when nothing is recorded.
        /// </summary>
        public double Average()
        {
            lock (_table)
                return _table.Rows.Count == 0 ? 0 : _table.Rows.Cast<DataRow>().Average(row => (long)row["Value"]);
        }
    }
}
