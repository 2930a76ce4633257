using System;
using System.Threading;
using System.Threading.Tasks;

namespace Seagull.Framework.Threading {
    /// <summary>
    /// Extension methods for the Task Parallel Library that make it easier to do simple things. Obviously,
    /// I came late to the TPL party...
    /// </summary>
    public static class TaskExtensionMethods {
        #region Private Methods
        /// <summary>
        /// Runs only when the antecedent ran to completion; a faulted or cancelled antecedent
        /// leaves this continuation cancelled instead of running it. ExecuteSynchronously runs it
        /// on the thread that completed the antecedent, so keep continuations short.
        /// </summary>
        private const TaskContinuationOptions Success = TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously;
        /// <summary>
        /// Runs only when the antecedent faulted. Not used by the handlers below, which spell out
        /// the same flags inline.
        /// </summary>
        private const TaskContinuationOptions Fault = TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously;
        /// <summary>
        /// Runs only when the antecedent was cancelled.
        /// </summary>
        private const TaskContinuationOptions Cancel = TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.ExecuteSynchronously;
        #endregion

        #region Fetch (Very Basic Wrappers for Task/Task<T> Constructors with Actions)
        /// <summary>
        /// Do something by constructing a <see cref="Task"/> with the argument delegate, primed
        /// for being run when we are ready to kick it off.
        /// </summary>
        /// <param name="action">Action to run within the Task</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        public static Task Do(this Action action, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            if (!cancellationToken.Equals(CancellationToken.None)) { return new Task(action, cancellationToken); }
            // The returned Task is cold: nothing runs until the caller calls Start. Calling Start
            // twice throws InvalidOperationException.
            return new Task(action);
        }

        /// <summary>
        /// Do something by constructing a <see cref="Task"/> with the argument delegate, primed
        /// for being run when we are ready to kick it off.
        /// </summary>
        /// <param name="action">Action to run within the Task</param>
        /// <param name="param">Parameter to be passed to the action</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        public static Task Do<T>(this Action<T> action, T param, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            if (!cancellationToken.Equals(CancellationToken.None)) { return new Task(() => { action(param); }, cancellationToken); }
            // The lambda captures param when Do is called, so a reference type is read when the
            // task runs, not when it is built.
            return new Task(() => { action(param); });
        }

        /// <summary>
        /// Do something by constructing a <see cref="Task{TResult}"/> with the argument delegate, primed
        /// for being run when we are ready to kick it off.
        /// </summary>
        /// <param name="func">Func to evaluate within the Task</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        public static Task<T> Do<T>(this Func<T> func, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            if (!cancellationToken.Equals(CancellationToken.None)) { return new Task<T>(func, cancellationToken); }
            // Cold like the other Do overloads; reading Result before Start blocks until someone
            // starts the task.
            return new Task<T>(func);
        }

        /// <summary>
        /// Do something by constructing a <see cref="Task{TResult}"/> with the argument delegate, primed
        /// for being run when we are ready to kick it off.
        /// </summary>
        /// <param name="func">Func to evaluate within the Task</param>
        /// <param name="param">Parameters to be passed to the Func</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        public static Task<T2> Do<T1, T2>(this Func<T1, T2> func, T1 param, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            if (!cancellationToken.Equals(CancellationToken.None)) { return new Task<T2>(() => { return func(param); }, cancellationToken); }
            // With a token, a token already cancelled before Start leaves the task cancelled and
            // func never runs.
            return new Task<T2>(() => { return func(param); });
        }
        #endregion

        #region Fetch Now (Very Basic Wrappers for Task.Factory.StartNew with Actions)
        /// <summary>
        /// Do something at once by wrapping <see cref="Task.Factory"/>.<see cref="TaskFactory.StartNew(Action,CancellationToken)"/>.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task DoNow(this Action action, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            if (!cancellationToken.Equals(CancellationToken.None)) { return Task.Factory.StartNew(action, cancellationToken); }
            // StartNew schedules at once on the current TaskScheduler, which is the ambient one
            // when called from inside another task, not always the thread pool.
            return Task.Factory.StartNew(action);
        }

        /// <summary>
        /// Do something at once by wrapping <see cref="Task.Factory"/>.<see cref="TaskFactory.StartNew(Action,CancellationToken)"/>.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="param"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task DoNow<T>(this Action<T> action, T param, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            if (!cancellationToken.Equals(CancellationToken.None)) { return Task.Factory.StartNew(() => { action(param); }, cancellationToken); }
            // param is captured once here; later changes to a value-type argument are not seen by
            // the running action.
            return Task.Factory.StartNew(() => { action(param); });
        }

        /// <summary>
        /// Do something at once by wrapping <see cref="Task.Factory"/>.<see cref="TaskFactory.StartNew(Action,CancellationToken)"/>.
        /// </summary>
        /// <param name="func"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<T> DoNow<T>(this Func<T> func, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            if (!cancellationToken.Equals(CancellationToken.None)) { return Task<T>.Factory.StartNew(func, cancellationToken); }
            // The token only stops the delegate from starting; once func is running, cancelling
            // the token does not interrupt it.
            return Task<T>.Factory.StartNew(func);
        }

        /// <summary>
        /// Do something at once by wrapping <see cref="Task.Factory"/>.<see cref="TaskFactory.StartNew(Action,CancellationToken)"/>.
        /// </summary>
        /// <param name="func"></param>
        /// <param name="param"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<T2> DoNow<T1, T2>(this Func<T1, T2> func, T1 param, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            if (!cancellationToken.Equals(CancellationToken.None)) { return Task<T2>.Factory.StartNew(() => { return func(param); }, cancellationToken); }
            // Exceptions thrown by func fault the returned task and surface on Wait or Result,
            // wrapped in an AggregateException.
            return Task<T2>.Factory.StartNew(() => { return func(param); });
        }

        #endregion

        #region Then Do (Chaining Task Actions, Pipelining)
        /// <summary>
        /// Begin another task to be performed after this task has completed, executing the continuation in whatever
        /// synchronization context the antecedent task menages to live in when it completes.
        /// </summary>
        /// <param name="task">The initial task around which we are creating a Continuation</param>
        /// <param name="action">The action to be performed by the initial Task</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        /// <param name="options">Options for the continuation(default: success, execute synchronously)</param>
        public static Task ThenDo(this Task task, Action action, CancellationToken cancellationToken = default, TaskContinuationOptions options = Success) {
            //if the CancellationToken has its default .None, take the base constructor
            //Always prefer the lazy evaluation method that completes on the current Thread.
            return (cancellationToken.Equals(CancellationToken.None) ? task.ContinueWith(x => { action(); }, options) : task.ContinueWith(x => { action(); }, cancellationToken, options, TaskScheduler.Default));
        }

        /// <summary>
        /// <see cref="ThenDo(Task, Action, CancellationToken, TaskContinuationOptions)"/>
        /// </summary>
        /// <param name="task">The initial task around which we are creating a Continuation. What was modified?</param>
        /// <param name="continuation">The continuation to be performed by the antecedent Task</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        /// <param name="options">Options for the continuation(default: success, execute synchronously)</param>
        public static Task ThenDo(this Task task, Action<Task> action, CancellationToken cancellationToken = default, TaskContinuationOptions options = Success) {
            //if the CancellationToken has its default .None, take the base constructor
            //Always prefer the lazy evaluation method that completes on the current Thread.
            return cancellationToken.Equals(CancellationToken.None) ? task.ContinueWith(action, options) : task.ContinueWith(action, cancellationToken, options, TaskScheduler.Default);
        }

        /// <summary>
        /// <see cref="ThenDo(Task,Action, CancellationToken, TaskContinuationOptions)"/>
        /// </summary>
        /// <param name="task">The initial task around which we are creating a Continuation</param>
        /// <param name="action">The action to be performed by the antecedent Task</param>
        /// <param name="param">Parameter to be passed to the continuation</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        /// <param name="options">Options for the continuation</param>
        public static Task ThenDo<T>(this Task task, Action<T> action, T param, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            //Always prefer the lazy evaluation method that completes on the current Thread.
            if (cancellationToken.Equals(CancellationToken.None)) { return task.ContinueWith(x => { action(param); }, Success); }
            return task.ContinueWith(x => { action(param); }, cancellationToken, Success, TaskScheduler.Default);
        }

        /// <summary>
        /// <see cref="ThenDo(Task,Action{T}, CancellationToken, TaskContinuationOptions)"/>
        /// </summary>
        /// <param name="task">The initial task around which we are creating a Continuation</param>
        /// <param name="action">The action to be performed by the antecedent Task</param>
        /// <param name="param">Parameter to be passed to the continuation</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        /// <param name="options">Options for the continuation</param>
        public static Task ThenDo<T>(this Task task, Action<Task, T> action, T param, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            //Always prefer the lazy evaluation method that completes on the current Thread.
            return (cancellationToken.Equals(CancellationToken.None) ? task.ContinueWith(x => { action(x, param); }, Success) : task.ContinueWith(x => { action(x, param); }, cancellationToken, Success, TaskScheduler.Default));
        }

        /// <summary>
        /// Begin another task to be performed after this task has completed, executing the continuation in whatever
        /// synchronization context the antecedent task menages to live in when it completes.
        /// </summary>
        /// <typeparam name="T">The output type of the continued task</typeparam>
        /// <param name="task">The initial task around which we are creating a Continuation</param>
        /// <param name="action">The continuation to be performed by the antecedent Task</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        /// <param name="options">Options for the continuation</param>
        public static Task<T> ThenDo<T>(this Task task, Func<T> func, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            //Always prefer the lazy evaluation method that completes on the current Thread.
            return (cancellationToken.Equals(CancellationToken.None) ? task.ContinueWith(x => { return func(); }, Success) : task.ContinueWith(x => { return func(); }, cancellationToken, Success, TaskScheduler.Default));
        }

        /// <summary>
        /// <see cref="ThenDo{T}(Task,Func{T}, CancellationToken, TaskContinuationOptions)"/>
        /// </summary>
        /// <typeparam name="T">The output type of the continued task</typeparam>
        /// <param name="task">The initial task around which we are creating a Continuation</param>
        /// <param name="action">The action to be performed by the antecedent Task, based on the original task.</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        /// <param name="options">Options for the continuation</param>
        public static Task<T> ThenDo<T>(this Task task, Func<Task, T> func, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            //Always prefer the lazy evaluation method that completes on the current Thread.
            return (cancellationToken.Equals(CancellationToken.None) ? task.ContinueWith(func, Success) : task.ContinueWith(func, cancellationToken, Success, TaskScheduler.Default));
        }

        /// <summary>
        /// <see cref="ThenDo{T}(Task,Func{T}, CancellationToken, TaskContinuationOptions)"/>
        /// </summary>
        /// <typeparam name="T1">The input type of the continued task</typeparam>
        /// <typeparam name="T2">The output type of the continued task</typeparam>
        /// <param name="task">The initial task around which we are creating a Continuation</param>
        /// <param name="func">The func to be performed by the antecedent Task</param>
        /// <param name="param">Parameters to be passed to the continuation Func</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        /// <param name="options">Options for the continuation</param>
        public static Task<T2> ThenDo<T1, T2>(this Task task, Func<T1, T2> func, T1 param, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            //Always prefer the lazy evaluation method that completes on the current Thread.
            return (cancellationToken.Equals(CancellationToken.None) ? task.ContinueWith(p => { return func(param); }, Success) : task.ContinueWith(p => { return func(param); }, cancellationToken, Success, TaskScheduler.Default));
        }

        /// <summary>
        /// <see cref="ThenDo{T}(Task,Func{T}, CancellationToken, TaskContinuationOptions)"/>
        /// </summary>
        /// <typeparam name="T1">The input type of the continued task</typeparam>
        /// <typeparam name="T2">The output type of the continued task</typeparam>
        /// <param name="task">The initial task around which we are creating a Continuation</param>
        /// <param name="func">The func to be performed by the antecedent Task, based on state from the preceeding task</param>
        /// <param name="param">Parameters to be passed to the continuation Func</param>
        /// <param name="cancellationToken">Pass if this operation is to be cancellable</param>
        /// <param name="options">Options for the continuation</param>
        public static Task<T2> ThenDo<T1, T2>(this Task task, Func<Task, T1, T2> func, T1 param, CancellationToken cancellationToken = default) {
            //if the CancellationToken has its default .None, take the base constructor
            //Always prefer the lazy evaluation method that completes on the current Thread.
            return (cancellationToken.Equals(CancellationToken.None) ? task.ContinueWith(p => { return func(p, param); }, Success) : task.ContinueWith(p => { return func(p, param); }, cancellationToken, Success, TaskScheduler.Default));
        }
        #endregion

        #region Do at Interval (Kick off a task that never terminates but sends an action on an interval)
        /// <summary>
        /// Kick off an action at some interval, stopping with the passed <see cref="CancellationToken"/>
        /// </summary>
        /// <param name="action">The action to perform at the given interval</param>
        /// <param name="interval">The interval at which to perform the given action</param>
        /// <param name="cancellationToken">The token by which to signal stopping this job</param>
        /// <returns>A <see cref="Task"/> that will block for a long time for the <see cref="CancellationToken"/> to timeout,
        /// call its <see cref="Action"/>, then do it again until the <see cref="CancellationToken"/> says to stop</returns>
        public static Task DoAtInterval(this Action action, TimeSpan interval, CancellationToken cancellationToken) {
            // Cold task: the loop starts only when the caller calls Start. The first call to
            // action comes one interval after Start, not at once.
            return new Task(() => {
                // Fails fast if the token was already cancelled. The token is not passed to the
                // Task, so this throw leaves the task Faulted, not Canceled.
                cancellationToken.ThrowIfCancellationRequested();
                // WaitOne returns true as soon as the token is cancelled, so cancellation ends the
                // wait early instead of after a full interval. A default (None) token never
                // signals, so the loop only ends when action throws.
                while (!cancellationToken.WaitHandle.WaitOne(interval)) {
                    // Guards against a cancel that lands between the wait ending and the action
                    // running.
                    cancellationToken.ThrowIfCancellationRequested();
                    // An exception from action ends the loop and faults the task; later intervals
                    // are never run.
                    action();
                }
                // The loop only exits through a signalled handle, so this always throws and the
                // task never ends as RanToCompletion.
                cancellationToken.ThrowIfCancellationRequested();
            });
        }

        /// <summary>
        /// Kick off an action at some interval, only while that action returns the bool specified by the targetValue arg,
        /// stopping with the passed <see cref="CancellationToken"/>
        /// </summary>
        /// <param name="action">The action to perform at the given interval</param>
        /// <param name="interval">The interval at which to perform the given action</param>
        /// <param name="cancellationToken">The token by which to signal stopping this job</param>
        /// <returns>A <see cref="Task"/> that will block for a long time for the <see cref="CancellationToken"/> to timeout,
        /// call its <see cref="Action"/>, then do it again until the <see cref="CancellationToken"/> says to stop</returns>
        public static Task DoAtIntervalUntil(this Func<bool> action, bool targetValue, TimeSpan interval, CancellationToken cancellationToken) {
            // Cold task like DoAtInterval; nothing runs until Start.
            return new Task(() => {
                cancellationToken.ThrowIfCancellationRequested();
                while (!cancellationToken.WaitHandle.WaitOne(interval)) {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Stops once action returns targetValue; e.g. targetValue false with action
                    // returning true, true, false ends after the third call.
                    if(action()==targetValue) { break; }
                }
                // Reached both on a match and on cancellation. After a match the task completes
                // normally unless the token was cancelled in the meantime.
                cancellationToken.ThrowIfCancellationRequested();
            });
        }

        /// <summary>
        /// Kick off an action now at some interval, stopping with the passed <see cref="CancellationToken"/>
        /// </summary>
        /// <param name="action">The action to perform at the given interval</param>
        /// <param name="interval">The interval at which to perform the given action</param>
        /// <param name="cancellationToken">The token by which to signal stopping this job</param>
        /// <returns>A <see cref="Task"/> that will block for a long time for the <see cref="CancellationToken"/> to timeout,
        /// call its <see cref="Action"/>, then do it again until the <see cref="CancellationToken"/> says to stop</returns>
        public static Task DoNowAtInterval(this Action action, TimeSpan interval, CancellationToken cancellationToken) {
            // Hot version of DoAtInterval: scheduled at once, but the first action call still
            // waits one interval.
            return Task.Factory.StartNew(() => {
                cancellationToken.ThrowIfCancellationRequested();
                // A zero interval makes WaitOne return at once, so action runs in a tight loop.
                while (!cancellationToken.WaitHandle.WaitOne(interval)) {
                    cancellationToken.ThrowIfCancellationRequested();
                    action();
                }
                // Always throws here, since the loop only exits on cancellation.
                cancellationToken.ThrowIfCancellationRequested();
            });
        }


        /// <summary>
        /// Kick off an action at some interval, only while that action returns the bool specified by the targetValue arg,
        /// stopping with the passed <see cref="CancellationToken"/>
        /// </summary>
        /// <param name="action">The action to perform at the given interval</param>
        /// <param name="interval">The interval at which to perform the given action</param>
        /// <param name="cancellationToken">The token by which to signal stopping this job</param>
        /// <returns>A <see cref="Task"/> that will block for a long time for the <see cref="CancellationToken"/> to timeout,
        /// call its <see cref="Action"/>, then do it again until the <see cref="CancellationToken"/> says to stop</returns>
        public static Task DoNowAtIntervalUntil(this Func<bool> action, bool targetValue, TimeSpan interval, CancellationToken cancellationToken) {
            // Hot version of DoAtIntervalUntil; the first check of action happens one interval
            // after scheduling.
            return Task.Factory.StartNew(() => {
                cancellationToken.ThrowIfCancellationRequested();
                while (!cancellationToken.WaitHandle.WaitOne(interval)) {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (action() == targetValue) { break; }
                }
                // Throws only when cancellation happened after the match or ended the wait.
                cancellationToken.ThrowIfCancellationRequested();
            });
        }

        /// <summary>
        /// <see cref="DoAtInterval(Action,TimeSpan,CancellationToken)"/>
        /// </summary>
        /// <param name="task">The Task to send through this Task</param>
        /// <param name="action">The action to perform at the given interval</param>
        /// <param name="interval">The interval at which to perform the given action</param>
        /// <param name="cancellationToken">The token by which to signal stopping this job</param>
        /// <returns>A <see cref="Task"/> that will block for a long time for the <see cref="CancellationToken"/> to timeout,
        /// call its <see cref="Action"/>, then do it again until the <see cref="CancellationToken"/> says to stop</returns>
        public static Task ThenDoAtInterval(this Task task, Action action, TimeSpan interval, CancellationToken cancellationToken,
            TaskContinuationOptions options = Success) {
            // options is not passed to ContinueWith, so this runs whatever the antecedent's
            // outcome (faulted, cancelled or completed).
            return task.ContinueWith(t => {
                cancellationToken.ThrowIfCancellationRequested();
                while (!cancellationToken.WaitHandle.WaitOne(interval)) {
                    cancellationToken.ThrowIfCancellationRequested();
                    action();
                }
                // Always throws on exit, since only cancellation ends the loop.
                cancellationToken.ThrowIfCancellationRequested();
            });
        }

        /// <summary>
        /// <see cref="DoAtIntervalUntil(Func{bool},bool,TimeSpan,CancellationToken)"/>
        /// </summary>
        /// <param name="task">The Task to send through this Task</param>
        /// <param name="action">The action to perform at the given interval</param>
        /// <param name="interval">The interval at which to perform the given action</param>
        /// <param name="cancellationToken">The token by which to signal stopping this job</param>
        /// <returns>A <see cref="Task"/> that will block for a long time for the <see cref="CancellationToken"/> to timeout,
        /// call its <see cref="Action"/>, then do it again until the <see cref="CancellationToken"/> says to stop</returns>
        public static Task ThenDoAtIntervalUntil(this Task task, Func<bool> action, bool targetValue, TimeSpan interval, CancellationToken cancellationToken,
            TaskContinuationOptions options = Success) {
            // options is not passed here, so the loop starts after any antecedent outcome.
            return task.ContinueWith(t => {
                cancellationToken.ThrowIfCancellationRequested();
                while (!cancellationToken.WaitHandle.WaitOne(interval)) {
                    cancellationToken.ThrowIfCancellationRequested();
                    if(action()==targetValue) { break; }
                }
                // After a match this throws only if the token was cancelled in the meantime;
                // otherwise the task completes.
                cancellationToken.ThrowIfCancellationRequested();
            });
        }

        /// <summary>
        /// <see cref="DoAtInterval(Action,TimeSpan,CancellationToken)"/>
        /// </summary>
        /// <param name="task">The Task to send through this Task</param>
        /// <param name="action">The action to perform at the given interval</param>
        /// <param name="interval">The interval at which to perform the given action</param>
        /// <param name="cancellationToken">The token by which to signal stopping this job</param>
        /// <returns>A <see cref="Task"/> that will block for a long time for the <see cref="CancellationToken"/> to timeout,
        /// call its <see cref="Action"/>, then do it again until the <see cref="CancellationToken"/> says to stop</returns>
        public static Task ThenDoAtInterval<T>(this Task<T> task, Action action, TimeSpan interval, CancellationToken cancellationToken,
            TaskContinuationOptions options = Success) {
            // Like the Task overload, the check after the loop throws when cancellation ends
            // the wait.
            return task.ContinueWith(t => {
                cancellationToken.ThrowIfCancellationRequested();
                while (!cancellationToken.WaitHandle.WaitOne(interval)) {
                    cancellationToken.ThrowIfCancellationRequested();
                    action();
                    // Checks again right after action, so a cancel during action ends the loop
                    // without waiting out another interval.
                    cancellationToken.ThrowIfCancellationRequested();
                }
                cancellationToken.ThrowIfCancellationRequested();
            });
        }

        /// <summary>
        /// <see cref="DoAtIntervalUntil(Func{bool},bool,TimeSpan,CancellationToken)"/>
        /// </summary>
        /// <param name="task">The Task to send through this Task</param>
        /// <param name="action">The action to perform at the given interval</param>
        /// <param name="interval">The interval at which to perform the given action</param>
        /// <param name="cancellationToken">The token by which to signal stopping this job</param>
        /// <returns>A <see cref="Task"/> that will block for a long time for the <see cref="CancellationToken"/> to timeout,
        /// call its <see cref="Action"/>, then do it again until the <see cref="CancellationToken"/> says to stop</returns>
        public static Task ThenDoAtIntervalUntil<T>(this Task<T> task, Func<bool> action, bool targetValue, TimeSpan interval, CancellationToken cancellationToken,
            TaskContinuationOptions options = Success) {
            // options is not passed to ContinueWith, so this runs after any outcome of the
            // antecedent.
            return task.ContinueWith(t => {
                cancellationToken.ThrowIfCancellationRequested();
                while (!cancellationToken.WaitHandle.WaitOne(interval)) {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Returns at once on a match, so a cancel after the match does not fault this
                    // task.
                    if (action() == targetValue) { return; }
                    // If cancellation ends the wait, the check after the loop throws, so the task
                    // does not complete normally.
                    cancellationToken.ThrowIfCancellationRequested();
                }
                cancellationToken.ThrowIfCancellationRequested();
            });
        }
        #endregion

        #region Error/Cancellation Handling
        /// <summary>
        /// Do nothing if something bad happens in the Task we pass
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public static Task IgnoreExceptions(this Task task) {
            // Reading Exception marks the fault as observed, so an unobserved-exception escalation
            // is not raised when the task is collected. The continuation itself is discarded.
            task.ContinueWith(c => { Exception exception = c.Exception; }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            // Returns the original task, not the continuation, so callers still see its fault on
            // Wait or Result.
            return task;
        }

        /// <summary>
        /// Do nothing if something bad happens in the Task we pass
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public static Task<T> IgnoreExceptions<T>(this Task<T> task) {
            // Same observation trick for Task<T>; Result still throws for callers that read it.
            task.ContinueWith(c => { Exception exception = c.Exception; }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }

        /// <summary>
        /// Handle exceptions from a task with the given Action
        /// </summary>
        /// <param name="task"></param>
        /// <param name="exceptionHandler"></param>
        /// <returns></returns>
        public static Task HandleExceptions(this Task task, Action<Exception> exceptionHandler) {
            // c.Exception is the AggregateException wrapping every inner fault; the handler gets
            // the wrapper, not the first inner exception.
            task.ContinueWith(c => { exceptionHandler(c.Exception); }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            // Returns the antecedent so calls can chain; an exception thrown by the handler faults
            // only the discarded continuation.
            return task;
        }

        /// <summary>
        /// Handle exceptions from a task with the given Action
        /// </summary>
        /// <param name="task"></param>
        /// <param name="exceptionHandler"></param>
        /// <returns></returns>
        public static Task<T> HandleExceptions<T>(this Task<T> task, Action<Exception> exceptionHandler) {
            // Runs on the thread that faulted the task because of ExecuteSynchronously, so a
            // handler that touches UI must marshal itself.
            task.ContinueWith(c => { exceptionHandler(c.Exception); }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }

        /// <summary>
        /// What happens if the Task is cancelled?
        /// </summary>
        /// <param name="task"></param>
        /// <param name="cancellationHandler"></param>
        /// <returns></returns>
        public static Task HandleCancellation(this Task task, Action cancellationHandler) {
            // Runs only for a Canceled task; a task that faulted through
            // ThrowIfCancellationRequested without the token passed to it is Faulted and does not
            // trigger this.
            task.ContinueWith(c => { cancellationHandler(); }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnFaulted| TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }
        /// <summary>
        /// What happens if the Task is cancelled?
        /// </summary>
        /// <param name="task"></param>
        /// <param name="cancellationHandler"></param>
        /// <returns></returns>
        public static Task<T> HandleCancellation<T>(this Task<T> task, Action cancellationHandler) {
            // Same as the Task overload; the original task is returned unchanged.
            task.ContinueWith(c => { cancellationHandler(); }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }
        #endregion

    }
}
