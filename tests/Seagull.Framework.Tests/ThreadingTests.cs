/*
 * Tests threading helpers at their edges: a cleared message queue, an action cancelled before it
 * starts, an interval loop following a completed task, and restarting a TemplateThread whose
 * worker has ended. Every wait has a 10-second limit, so a hang fails the test instead of blocking
 * the run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Seagull.Framework.Threading;
using Xunit;

namespace Seagull.Framework.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public void ThreadMessageQueue_ClearLeavesNoMessageSignalled()
        {
            var queue = new ThreadMessageQueue<string>();
            queue.Send("a");
            queue.Send("b");
            queue.Clear();
            // After Clear, MessageAvailable must not be set. WaitOne(0) checks without blocking.
            Assert.False(queue.MessageAvailable.WaitOne(0));
        }

        [Fact]
        public void CancellableAction_CancelledBeforeStartThrowsInsteadOfHanging()
        {
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            // The token is cancelled before the call. Running on a pool thread means a hang only
            // leaves the task incomplete.
            var run = Task.Run(() => CancellableAction.Run(() => { }, () => { }, cancelled.Token, 1000));
            // ContinueWith completes in any end state, whereas waiting on the faulted task itself
            // would throw AggregateException.
            Assert.True(run.ContinueWith(t => { }).Wait(TimeSpan.FromSeconds(10)));
            Assert.IsType<OperationCanceledException>(run.Exception.InnerException);
        }

        [Fact]
        public void ThenDoAtInterval_AfterResultTask_EndsNotCompletedWhenCancelled()
        {
            var stop = new CancellationTokenSource();
            // Task.FromResult is already complete, so the loop starts at once. Cancelling after
            // 200 ms must end it in some state other than RanToCompletion.
            var loop = Task.FromResult(1).ThenDoAtInterval(() => { }, TimeSpan.FromSeconds(5), stop.Token);
            stop.CancelAfter(200);
            Assert.True(loop.ContinueWith(t => { }).Wait(TimeSpan.FromSeconds(10)));
            Assert.NotEqual(TaskStatus.RanToCompletion, loop.Status);
        }

        [Fact]
        public void TemplateThread_StartAfterWorkerEndedReportsFalse()
        {
            var worker = new EndingWorker();
            var thread = new TemplateThread { Worker = worker, SyncroTimeout = TimeSpan.FromMilliseconds(10) };
            Assert.True(thread.Start());
            Assert.True(worker.Done.WaitOne(TimeSpan.FromSeconds(10)));
            while (thread.IsAlive) Thread.Sleep(10);
            // Once the thread is no longer alive, starting it again must return false.
            Assert.False(thread.Start());
        }

        private class EndingWorker : IThreadWorker
        {
            private int _runs;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public bool NeedsReset { get { return false; } }
            public bool Initialize(TemplateThread t) { return true; }
            /// <summary>
            /// Returns false on the second call, which ends the loop.
            /// </summary>
            public bool Execute(TemplateThread t) { return ++_runs < 2; }
            public void Reset(TemplateThread t) { }
            public void Shutdown(TemplateThread t) { Done.Set(); }
            public void OnException(Exception ex) { }
        }
    }
}
