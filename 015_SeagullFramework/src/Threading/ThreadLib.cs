using Seagull.Framework.Logging;
using System;
using System.Collections;
using System.Threading;

namespace Seagull.Framework.Threading
{
    #region SyncroSet Class
    // A second, older copy of SyncroSet; Threading/SyncroSet.cs is the fuller one and the one built.
#if SYNCROSET_THREADLIB_COPY

        /// <summary>
        /// Parallel lists: _bShutdown[i] marks whether _waitHandles[i] is a shutdown handle, so
        /// both lists must always be added to and cleared together.
        /// </summary>
        internal class SyncroSet
        {
            private ArrayList _waitHandles = new ArrayList();
            private ArrayList _bShutdown   = new ArrayList();
            /// <summary>
            /// Timeout.Infinite (-1) means no shutdown handle fired on the last wait.
            /// </summary>
            private int _shutdownSignaled  = Timeout.Infinite;

            internal WaitHandle TriggeredHandle
            {
                private set; get;
            }

            internal bool TimedOut
            {
                private set;
                get;
            }

            /// <summary>
            /// Returns WaitTimeout when the set is empty or nothing fires; TimedOut stays true in
            /// both cases.
            /// </summary>
            internal int WaitAny(TimeSpan timeout)
            {
                TimedOut = true;
                TriggeredHandle = null;
               
                if (_waitHandles.Count > 0)
                {
                    WaitHandle[] waitArray = new WaitHandle[_waitHandles.Count];
                
                    for (int i = 0; i < _waitHandles.Count; i++)
                        waitArray[i] = (WaitHandle)_waitHandles[i];
                
                    // The array is rebuilt on every call, so handles added between waits take part
                    // in the next wait.
                    int index = WaitHandle.WaitAny(waitArray, timeout, false);
                    
                    if (index != WaitHandle.WaitTimeout)
                    {
                        TimedOut = false;
                        TriggeredHandle = (WaitHandle)_waitHandles[index];
                        // Overwritten on every signalled wait, so a later non-shutdown signal
                        // clears an earlier shutdown flag.
                        _shutdownSignaled = (bool)_bShutdown[index] ? index : Timeout.Infinite;
                    }
                
                    GC.KeepAlive(waitArray);
                    return index;
                }
                
                return WaitHandle.WaitTimeout;
            }   
        
            internal int WaitAny(int waitTime)
            {
                // Milliseconds, e.g. 1500 becomes 1.5 seconds.
                return WaitAny(new TimeSpan(0, 0, 0, 0, waitTime));
            }

            internal bool IsShutdownSignaled()
            {
                return (_shutdownSignaled != Timeout.Infinite);
            }

            internal void Add(WaitHandle handle, bool bIsShutdown)
            {
                // Duplicate handles are ignored so both lists stay aligned.
                if (!_waitHandles.Contains(handle))
                {
                    _waitHandles.Add(handle);
                    _bShutdown.Add(bIsShutdown);
                }
            }

            internal void Clear()
            {
                _waitHandles.Clear();
                _bShutdown.Clear();
            }

            internal int Count
            {
                get
                {
                    return _waitHandles.Count;
                }
            }
        }

#endif
    #endregion SyncroSet Class

    #region TemplateThread Class

        /// <summary>
        /// Runs an IThreadWorker loop that wakes when a wait handle fires or the SyncroTimeout
        /// elapses, and exits on a shutdown handle.
        /// </summary>
        public class TemplateThread
        {
            private Thread            _workerThread;
            private ManualResetEvent  _shutdownEvent;
            private SyncroSet         _syncroSet;
            private string            _threadName;
            private bool              _isBackground;
            private ReaderWriterLock  _syncroLock = new ReaderWriterLock();
            /// <summary>
            /// Defaults to one second, so Execute runs at least once per second even with no
            /// signal.
            /// </summary>
            private TimeSpan          _synchroTimeout = TimeSpan.FromSeconds(1);

            public ManualResetEvent GlobalShutdownEvent {get; set;}
            public IThreadWorker    Worker              {get; set;}

            public TimeSpan SyncroTimeout
            {
                set { _synchroTimeout = value; }
                get { return _synchroTimeout;  }
            }

            // Name must be set before starting the Thread.
            public string Name
            {
                set
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        _threadName = value;
                        if (_workerThread != null) _workerThread.Name = value;
                    }
                }
            }

            public bool IsAlive
            {
                get
                {
                    if (_workerThread != null)
                        return _workerThread.IsAlive;
          
                    return false;
                }
            }

            public WaitHandle TriggeredHandle
            {
                get
                {
                    WaitHandle triggeredHandle = null;
                    
                    _syncroLock.AcquireReaderLock(Timeout.Infinite);
                    
                    if (_syncroSet != null)
                        triggeredHandle = _syncroSet.TriggeredHandle;
                    
                    _syncroLock.ReleaseReaderLock();
                    
                    return triggeredHandle;
                }
            }

            // IsBackground must be set before starting the Thread.
            public bool IsBackground
            {
                set
                {
                    _isBackground = value;
                    if (_workerThread != null) _workerThread.IsBackground = value;
                }
                get
                {
                    return _isBackground;
                }
            }

            /// <summary>
            /// Returns false when no worker is set; a thread that is already alive is not started
            /// again.
            /// </summary>
            public bool Start()
            {
                bool isOk = true;

                Initialize();
                
                if ((_workerThread == null) || (Worker == null))
                    return false;
                
                try
                {
                    if (!_workerThread.IsAlive)
                        _workerThread.Start(this);
                }
                catch (ThreadStartException)
                {
                    Cleanup();
                    isOk = false;
                }
                catch (ThreadStateException)
                {
                    Cleanup();
                    isOk = false;
                }

                return isOk;
            }

            // Stop the thread then clean up (call the Shutdown handler first, then Cleanup)
            public bool Stop(TimeSpan timeout)
            {
                // Stopping an instance that was never started is a no-op that still reports
                // success.
                if (_workerThread == null)
                {
                    return true;
                }

                if (_workerThread.IsAlive)
                {
                    // Sets the private shutdown event so the loop's next wait wakes and runs
                    // Worker.Shutdown.
                    _shutdownEvent.Set();
                    bool isSuccess = _workerThread.Join(timeout);

                    if (!isSuccess)
                    {
                        // If Join times out, the thread is aborted; ThreadRoutine catches the
                        // abort and still calls Shutdown.
                        _workerThread.Abort();
                    }
                }

                // Always returns true, even when the thread had to be aborted.
                Cleanup();
                return true;
            }

            public void Synchronize()
            {
                _syncroLock.AcquireReaderLock(Timeout.Infinite);

                InitializeSyncro();
                
                // Waits under the reader lock, so AddWaitHandle blocks until the wait ends, for at
                // most SyncroTimeout.
                _syncroSet.WaitAny(SyncroTimeout);
                
                _syncroLock.ReleaseReaderLock();
            }

            public void AddWaitHandle(WaitHandle handle, bool bIsShutdown)
            {
                try
                {
                    _syncroLock.AcquireWriterLock(Timeout.Infinite);
                    InitializeSyncro();
                    _syncroSet.Add(handle, bIsShutdown);
                }
                finally
                {
                    _syncroLock.ReleaseWriterLock();
                }
            }

            /// <summary>
            /// Before the set exists it polls the events directly, preferring the global event over
            /// the private one.
            /// </summary>
            public bool ShutdownSignaled()
            {
                if (_syncroSet == null)
                {
                    if (GlobalShutdownEvent == null)
                    {
                        if (_shutdownEvent == null)
                            return false;
                        else
                            return _shutdownEvent.WaitOne(TimeSpan.Zero, false);
                    }
                    else
                    {
                        return GlobalShutdownEvent.WaitOne(TimeSpan.Zero, false);
                    }
                }
                else
                {
                    bool isShutdown = false;
                    
                    _syncroLock.AcquireReaderLock(Timeout.Infinite);
                    
                    isShutdown = _syncroSet.IsShutdownSignaled();
                    
                    _syncroLock.ReleaseReaderLock();
                    
                    return isShutdown;
                }
            }

            public bool TimedOut()
            {
                bool timedOut = false;
                
                _syncroLock.AcquireReaderLock(Timeout.Infinite);

                if (_syncroSet != null)
                    timedOut = _syncroSet.TimedOut;
                
                _syncroLock.ReleaseReaderLock();
                
                return timedOut;
            }

            private void Initialize()
            {
                InitializeSyncro();

                if (_workerThread == null)
                {
                    ParameterizedThreadStart threadStart = new ParameterizedThreadStart(ThreadRoutine);

                    _workerThread = new Thread(threadStart);
                    
                    _workerThread.IsBackground = IsBackground;
                    
                    if (!string.IsNullOrEmpty(_threadName))
                        _workerThread.Name = _threadName;
                }
            }

            /// <summary>
            /// Shutdown handles are added only when the set is empty, so after Clear they are added
            /// again on the next start.
            /// </summary>
            private void InitializeSyncro()
            {
                // Create the thread's private (shutdown) sync event.
                if (_shutdownEvent == null)
                    _shutdownEvent = new ManualResetEvent(false);

                // Create the thread's sync collection.
                if (_syncroSet == null)
                    _syncroSet = new SyncroSet();

                // If the thread's sync collection is empty, then add the synchronization events.
                if (_syncroSet.Count == 0)
                {
                    if (GlobalShutdownEvent != null)
                        _syncroSet.Add(GlobalShutdownEvent, true);
                        
                    _syncroSet.Add(_shutdownEvent, true);
                }
            }

            /// <summary>
            /// Nulling the fields lets a later Start create a new thread and shutdown event.
            /// </summary>
            private void Cleanup()
            {
                _workerThread = null;
                _shutdownEvent = null;

                try
                {
                    // A timeout here throws ApplicationException, after which releasing a lock
                    // that is not held throws again.
                    _syncroLock.AcquireWriterLock(TimeSpan.FromSeconds(10));

                    _syncroSet.Clear();
                }
                finally
                {
                    _syncroLock.ReleaseWriterLock();
                }

            }

            /// <summary>
            /// Order: Initialize once, then repeatedly wait, check shutdown, and Execute; a false
            /// Execute either exits, resets or ends the loop.
            /// </summary>
            protected static void ThreadRoutine (Object context)
            {
                TemplateThread templateThread = context as TemplateThread;

                if (templateThread == null || templateThread.Worker == null)
                {
                    return;
                }

                try
                {
                    if (!templateThread.Worker.Initialize(templateThread))
                    {
                        return;
                    }

                    while (true)
                    {
                        templateThread.Synchronize();

                        if (templateThread.ShutdownSignaled())
                        {
                            templateThread.Worker.Shutdown(templateThread);
                            return;
                        }

                        if (templateThread.Worker.Execute(templateThread) == false)
                        {
                            // A shutdown seen after a failed Execute returns without calling
                            // Worker.Shutdown.
                            if (templateThread.ShutdownSignaled())
                            {
                                return;
                            }

                            // If the worker does not need a reset, the loop ends and Shutdown runs
                            // below.
                            if (templateThread.Worker.NeedsReset == false)
                            {
                                break;
                            }
                            
                            templateThread.Worker.Reset(templateThread);
                        }
                    }

                    templateThread.Worker.Shutdown(templateThread);
                }
                catch (ThreadAbortException)
                {
                    if (templateThread != null)
                    {
                        if (templateThread.Worker != null)
                        {
                            templateThread.Worker.Shutdown(templateThread);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Other exceptions go to the worker, and Shutdown is then not called.
                    templateThread.Worker.OnException(ex);
                }
            }
        }

    #endregion TemplateThread Class
}
