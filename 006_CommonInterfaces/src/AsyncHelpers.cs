using System;
using System.Threading;
using System.Threading.Tasks;

namespace CommonInterfaces
{
    /// <summary>
    /// Runs work off the calling thread as a task, and runs a task to completion from synchronous code.
    /// </summary>
    public static class AsyncHelpers
    {
        /// <summary>Runs the action on the thread pool; the returned task ends when it does.</summary>
        public static Task RunAsync(Action action)
        {
            return Task.Run(action);
        }

        /// <summary>Runs the function on the thread pool; the returned task carries its result.</summary>
        public static Task<T> RunAsync<T>(Func<T> function)
        {
            return Task.Run(function);
        }

        /// <summary>
        /// Runs an asynchronous method to its end and waits for it. The task runs on the thread pool, so a
        /// continuation that would come back to the caller's (UI) synchronisation context cannot deadlock.
        /// The task's own exception is thrown, not an AggregateException.
        /// </summary>
        public static void RunSync(Func<Task> task)
        {
            Task.Run(task).GetAwaiter().GetResult();
        }

        /// <summary>As RunSync, returning the task's result.</summary>
        public static T RunSync<T>(Func<Task<T>> task)
        {
            return Task.Run(task).GetAwaiter().GetResult();
        }
    }
}
