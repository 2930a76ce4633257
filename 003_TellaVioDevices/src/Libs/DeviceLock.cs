/*
 * Keeps a process-wide table of which client object holds each device name, so only one client at
 * a time can claim a name. Claims never wait; they report success or failure at once.
 */
using System.Collections.Generic;

namespace TellaVio.Devices.Libs
{
    public class DeviceLock
    {
        private static object _ConcurrencyLock = new object();

        private static Dictionary<string, object> _lockTable = new Dictionary<string, object>();

        public static bool getDeviceLock(object client, string lockableDevice)
        {
            lock (_ConcurrencyLock)
            {
                // A second claim fails even when it comes from the client that already holds the
                // name.
                if (_lockTable.ContainsKey(lockableDevice) == false)
                {
                    _lockTable[lockableDevice] = client;
                    return true;
                }
                else
                    return false;
            }
        }

        public static void releaseDeviceLock(object client, string lockableDevice)
        {
            lock (_ConcurrencyLock)
            {
                // Only the holder can release, compared by reference; other clients and unclaimed
                // names are ignored.
                if (_lockTable.ContainsKey(lockableDevice) && _lockTable[lockableDevice] == client)
                    _lockTable.Remove(lockableDevice);
            }
        }
    }
}
