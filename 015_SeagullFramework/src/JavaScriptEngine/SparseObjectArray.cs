/*
 * Represents an array on top of DynamicConcurrentDictionary, storing each element under its
 * decimal index string and the length under a reserved key. Elements may be set at any index,
 * leaving holes, and Length grows to cover the highest index set through the integer indexer. Null
 * elements are written on XML serialization, so explicit nulls survive a round trip.
 */
using Seagull.Framework.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Seagull.Framework.JavaScriptEngine
{
    public class SparseObjectArray : DynamicConcurrentDictionary
    {
        public SparseObjectArray()
            : this(0)
        {
        }

        const string LengthKeyName = "___length";

        /// <summary>
        /// Per-thread map from each input array still being converted to its wrapper, keyed by
        /// reference, so a nested array pointing back to an enclosing one reuses that wrapper
        /// instead of recursing forever.
        /// </summary>
        [ThreadStatic]
        static Dictionary<object[], SparseObjectArray> _selfRefMap = null;
        
        public SparseObjectArray(object[] array)
        {
            if (_selfRefMap == null)
                _selfRefMap = new Dictionary<object[], SparseObjectArray>();
            _selfRefMap[array] = this;

            for (int i = 0; i < array.Length; ++i)
            {
                if (array[i] is object[])
                {
                    var sub = array[i] as object[];
                    // For a = {1, a}, element 1 is found in the map and this["1"] becomes this
                    // wrapper itself.
                    if (_selfRefMap.ContainsKey(sub))
                        this[i.ToString()] = _selfRefMap[sub];
                    else
                        this[i.ToString()] = new SparseObjectArray(array[i] as object[]);
                }
                else
                    this[i.ToString()] = array[i];
            }
            // Only arrays still being converted stand in the map, so a later conversion wraps an array as it is then.
            _selfRefMap.Remove(array);
            
            // Set after the loop because the string indexer used above does not update Length.
            Length = array.Length;
        }

        public SparseObjectArray(int length)
        {
            Length = length;
        }

        public IEnumerable<int> Indexes
        {
            get
            {
                return GetIndexes().OrderBy(i => i);
            }
        }
    
        [XmlIgnore]
        public object this[int index]
        {
            get
            {
                return this[index.ToString()];
            }
            set
            {
                this[index.ToString()] = value;
                // Grows but never shrinks: with Length 3, setting [7] makes it 8, while setting
                // [1] keeps 3.
                this.Length = Math.Max(this.Length, index + 1);
            }
        }

        [XmlIgnore]
        public int Length
        {
            get
            {
                if (!Contains(LengthKeyName))
                    return 0;
                return (int)this[LengthKeyName];
            }
            private set
            {
                this[LengthKeyName] = value;
            }
        }

        public override string ToString()
        {
            StringBuilder b = new StringBuilder();

            b.AppendFormat("[");

            int count = 0;
            foreach (int index in this.Indexes)
            {
                // Prints at most 20 elements; nested arrays show only as [...] or [], which also
                // stops cycles from recursing.
                if (count >= 20)
                    break;

                if (count > 0)
                    b.Append(",");

                count++;

                if (this[index] == null)
                    b.Append(string.Empty);
                else if (this[index] is SparseObjectArray)
                {
                    if ((this[index] as SparseObjectArray).Indexes.Count() > 0)
                        b.Append("[...]");
                    else
                        b.Append("[]");
                }
                else
                    b.Append(DynamicConcurrentDictionary.ConvertToMessageString(this[index]));
            }
            // Adds "..." when indexes were left out, e.g. 25 indexes print 20 then "...]".
            b.AppendFormat("{0}]", this.Indexes.Count() > count ? "..." : string.Empty);

            return b.ToString();
        }

        protected override bool ShouldSerialize_NullValueItems()
        {
            return true;
        }

        public static implicit operator SparseObjectArray(object[] objectArray)
        {
            return new SparseObjectArray(objectArray);
        }

        IEnumerable<int> GetIndexes()
        {
            foreach (var key in Dictionary.Keys)
            {
                int index = 0;
                // The length key and non-numeric keys fail to parse, and indexes at or past Length
                // are skipped; Indexes then sorts numerically, so 10 follows 2.
                if (int.TryParse(key, out index) && index < Length)
                    yield return index;
            }
        }

    }
}
