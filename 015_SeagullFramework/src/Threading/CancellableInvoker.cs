using System;
using System.Threading;

namespace Seagull.Framework.Threading
{
    /// <summary>
    /// Provides an ability to stop invoking delegates with <see cref="CancellationToken"/>.
    /// </summary>
    /// <remarks>
    /// http://blogs.msdn.com/b/pfxteam/archive/2013/08/07/how-to-cancel-the-uncancellable-operations.aspx
    /// http://wiki.codeplex.com/wikipage?project=MassTransit&title=ScheduleTimeout%20Service
    /// http://wiki.codeplex.com/wikipage?project=MassTransit&title=ScheduleTimeout%20RTO
    /// http://masstransit-project.com/MassTransit/advanced/sagas/timeouts.html
    /// </remarks>
    public class CancellableInvoker
    {
        /// <summary>
        /// Invokes a function asynchronously with the ability to be cancelled.
        /// </summary>
        /// <typeparam name="T">The return type of the function.</typeparam>
        /// <param name="asyncDelegate">The function to invoke.</param>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to monitor for cancellation requests.</param>
        /// <returns></returns>
        public static T InvokeFunction<T>(Func<T> asyncDelegate, CancellationToken? cancelToken = null)
        {
            if (cancelToken.HasValue)
            {
                var asyncResult = asyncDelegate.BeginInvoke(null, null);
                WaitHandle.WaitAny(new[] { asyncResult.AsyncWaitHandle, cancelToken.Value.WaitHandle });
                cancelToken.Value.ThrowIfCancellationRequested();
                return asyncDelegate.EndInvoke(asyncResult);
            }
            return asyncDelegate();
        }

        /// <summary>
        /// Invokes an action asynchronously with the ability to be cancelled.
        /// </summary>
        /// <param name="asyncDelegate">The action to invoke.</param>
        /// <param name="cancelToken">The <see cref="CancellationToken"/> to monitor for cancellation requests.</param>
        public static void InvokeAction(Action asyncDelegate, CancellationToken? cancelToken = null)
        {
            InvokeFunction<object>(() =>
            {
                asyncDelegate();
                return null;
            }, cancelToken);
        }
    }
}
