/*
 * Keeps a reference count for each key that MakeKey builds from objectName and psid. AddACEToList
 * increments the count and returns the new value. RemoveACEFromList decrements it and drops the
 * key at zero, so the dictionary holds only positive counts.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Seagull.Interop
{
    partial class AccessControlEntryCache : IDisposable
    {
        private readonly Dictionary<string, int> _ACEClients = new Dictionary<string, int>();
        public AccessControlEntryCache()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._ACEClients.Clear();
            }
        }

        public unsafe void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public unsafe int AddACEToList(char* objectName, void* psid)
        {
            int count;
            string key = null;
            // Because DEBUG is defined at the top of this file, the assert is compiled into every
            // build. A null psid then returns -1.
            Debug.Assert(psid != null);
            if (psid == null)
            {
                return -1;
            }
            key = this.MakeKey(objectName, psid);
            this._ACEClients.TryGetValue(key, out count);
            count += 1;
            this._ACEClients[key] = count;
            return count;
        }

        public unsafe int RemoveACEFromList(char* objectName, void* psid)
        {
            int count;
            string key = null;
            Debug.Assert(psid != null);
            if (psid == null)
            {
                return -1;
            }
            key = this.MakeKey(objectName, psid);
            if (this._ACEClients.TryGetValue(key, out count))
            {
                count -= 1;
                Debug.Assert(count >= 0);
                if (count == 0)
                {
                    this._ACEClients.Remove(key);
                }
                else
                {
                    this._ACEClients[key] = count;
                }
            }
            // An unknown key leaves count at its default of 0, so 0 is returned and the dictionary
            // is left unchanged.
            return count;
        }
    }
}
