/*
 * Runs work under a timeout and a cancellation token with optional abort handling, and races a set
 * of tasks for the first acceptable result. Run executes the action on its own long-running task
 * and waits for whichever comes first: completion, cancellation or timeout. On cancellation or
 * timeout it calls the abort action repeatedly and can finally abort the worker thread.
 * RunParallelTasks starts one task per input and lets serialized continuations record failures and
 * stop at the first result the predicate accepts.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Framework.Threading
{
    public class CancellableAction
    {
        public static void Run(Action runAction, Action abortAction, CancellationToken token, int timeout, int forcedAbortTimeout = -1)
        {
            ManualResetEvent runActionFinished = new ManualResetEvent(false);
            Thread threadOfRunAction = null;

            Action runTask = () =>
            {
                try
                {
                    // The worker thread is captured so abortTask can force it to stop later.
                    threadOfRunAction = Thread.CurrentThread;
                    runAction();

                }
                finally
                {
                    runActionFinished.Set();
                }
            };

            Action abortTask = () =>
            {
                // With neither an abort callback nor a positive forced-abort time there is nothing
                // to do, so the caller does not wait for the work to finish.
                if (abortAction == null && forcedAbortTimeout <= 0)
                {
                    return;
                }

                DateTime abortActionStart = DateTime.Now;
                try
                {

                    // Polls every 200 ms until the work ends; with forcedAbortTimeout 1000,
                    // abortAction runs on each pass, and once more than 1000 ms have passed since
                    // aborting began, the worker thread is aborted and the loop exits.
                    while (!runActionFinished.WaitOne(200))
                    {

                        if (abortAction != null)
                        {
                            abortAction();
                        }

                        // The thread check keeps the waiting thread from aborting itself.
                        if (threadOfRunAction != null && threadOfRunAction != Thread.CurrentThread && forcedAbortTimeout > 0)
                        {
                            if ((DateTime.Now - abortActionStart).TotalMilliseconds > forcedAbortTimeout)
                            {

                                threadOfRunAction.Abort();
                                threadOfRunAction = null;
                                break;
                            }
                        }

                    }

                }
                catch
                {
                }
            };

            token.ThrowIfCancellationRequested();

            try
            {
                var runActionTask = Task.Factory.StartNew(runTask, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
               
                // A zero or negative timeout means waiting without limit.
                if (timeout <= 0) timeout = Timeout.Infinite;
                var waitHandleForAnyOf = new[] { token.WaitHandle, runActionFinished };
                // WaitAny returns when the token is cancelled or the work finishes; only a timeout
                // runs abortTask here, and the TimeoutException it throws is not handled by the
                // catches below.
                if (WaitHandle.WaitAny(waitHandleForAnyOf, timeout) == WaitHandle.WaitTimeout)
                {
                    abortTask();
                    throw new TimeoutException();
                }

                token.ThrowIfCancellationRequested();
                runActionTask.Wait();
            }
            catch (OperationCanceledException)
            {
                abortTask();
                token.ThrowIfCancellationRequested();
            }
            catch (AggregateException ae)
            {
                // A single inner failure is rethrown as itself; several are folded into one
                // ApplicationException message.
                if (ae.Flatten().InnerExceptions.Count == 1)
                {
                    throw ae.Flatten().InnerExceptions[0];
                }
                else
                {
                    throw new ApplicationException(ae.FlattenMessage());
                }
            }
        }

        public static TResult RunParallelTasks<T, TResult>(
            IEnumerable<T> inputs,
            Func<T, Task<TResult>> taskFactory,
            Func<TResult, bool> predict,
            int timeout,
            CancellationToken cancelToken)
        {
            if (inputs == null || taskFactory == null || predict == null)
                throw new ArgumentNullException("inputs/taskFactory/satisfy");

            cancelToken.ThrowIfCancellationRequested();

            if (inputs.Count() == 0)
                return default(TResult);

            var successOrDefault = default(TResult);
            bool anySuccess = false;

            var lockContinue = new object();
            var tasks = new List<Task>();
            var errors = new List<Exception>();
            // The countdown starts at the number of inputs; each finished continuation takes one
            // and a success takes all that remain, so Wait returns when every task has finished or
            // one result is accepted.
            CountdownEvent countdownEvent = new CountdownEvent(inputs.Count());
            CancellationTokenSource continueCancellation = new CancellationTokenSource();

            Action<Task<TResult>> continueAction = (ante) =>
            {
                lock (lockContinue)
                {
                    try
                    {
                        if (continueCancellation.IsCancellationRequested || ante.IsCanceled)
                            return;

                        if (ante.IsFaulted)
                        {
                            errors.Add(ante.Exception != null ?
                                ante.Exception.Flatten().InnerExceptions[0] : ante.Exception);
                            return;
                        }

                        // With three inputs, if the first faults the count drops to 2; if the
                        // second then passes predict, Signal(2) brings it to 0, and later
                        // continuations either never run or return at the cancellation check.
                        if (predict(ante.Result))
                        {
                            successOrDefault = ante.Result;
                            continueCancellation.Cancel(); // stop all remaining tasks
                            countdownEvent.Signal(countdownEvent.CurrentCount); // force the wait method to return;
                            anySuccess = true;
                        }
                    }
                    finally
                    {
                        // The guard avoids signalling a countdown already forced to zero, which
                        // would throw.
                        if (countdownEvent.CurrentCount > 0)
                            countdownEvent.Signal();
                    }
                }
            };


            foreach (var input in inputs)
            {
                if (countdownEvent.IsSet)
                    break;

                // taskFactory must return tasks that are not yet started, since each one is
                // started here after its continuation is attached.
                var task = taskFactory(input);
                task.ContinueWith(continueAction, continueCancellation.Token);
                tasks.Add(task);
                task.Start();

                cancelToken.ThrowIfCancellationRequested();
            }

            if (!countdownEvent.Wait(timeout, cancelToken))
                throw new TimeoutException();

            // Failures surface only when nothing succeeded; with no success and no errors,
            // default(TResult) is returned.
            if (anySuccess == false && errors.Count > 0)
                throw new AggregateException(errors);

            return successOrDefault;
        }

    }
}
