using System;
using System.Threading.Tasks;

namespace FENNERA
{
    /// <summary>
    /// Contains helper methods for awaiting promises with async/await.
    /// </summary>
    public static class SGPromiseTaskExtensions
    {
        /// <summary>
        /// Converts an SGPromise<T> to a System.Threading.Tasks.Task<T> so it can be awaited with async/await.
        /// </summary>
        public static Task<T> AsTask<T>(this SGPromise<T> promise)
        {
            // A null promise fails here at once instead of later inside the continuation chain.
            if (promise == null) throw new ArgumentNullException(nameof(promise));

            // Continuations run asynchronously so code after an await does not run inside the
            // promise's callback loop while its lock is held.
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Passing true registers this as a main-flagged handler, matching the default of the
            // other promise APIs.
            promise.WhenComplete((value, ex) =>
            {
                if (ex != null)
                {
                    // A rejection becomes a faulted task, so awaiting rethrows the SGException.
                    tcs.TrySetException(ex);
                    return;
                }
                tcs.TrySetResult(value);
            }, true);

            return tcs.Task;
        }

        /// <summary>
        /// Allows `await promise` syntax directly.
        /// </summary>
        public static System.Runtime.CompilerServices.TaskAwaiter<T> GetAwaiter<T>(this SGPromise<T> promise)
        {
            // Each await builds a new task and registers a new handler; the promise itself is not
            // changed.
            return promise.AsTask().GetAwaiter();
        }
    }
}
