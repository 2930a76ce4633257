/*
 * Lets one operation at a time run on an instance. getOperationLock waits for the previous holder
 * to release and then records the new operation name. The event starts signaled, so the first
 * caller passes at once.
 */
using System;
using System.Threading;

namespace TellaVio.Devices.Libs
{
    public class OperationLock
    {
        private ManualResetEvent _wait_object;
        private object _concurrency_lock;
        private string _operation;

        public OperationLock()
        {
            _wait_object = new ManualResetEvent(true);
            _concurrency_lock = new object();
            _operation = "NONE";
        }

        public void getOperationLock(String operation)
        {
            lock (_concurrency_lock)
            {
                _wait_object.WaitOne();
                _wait_object.Reset();
                _operation = operation;
            }
        }

        /// <summary>
        /// Any caller can release, and the operation argument is not checked.
        /// </summary>
        public void releaseOperationLock(string operation)
        {
            _wait_object.Set();
        }

        /// <summary>
        /// Starts as NONE and keeps the last name set, even after release.
        /// </summary>
        public String getCurrentOperation()
        {
            return _operation;
        }
    }
}
