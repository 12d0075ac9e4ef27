using System;
using System.Threading.Tasks;

namespace IoT_Server_Plugin
{
    /// <summary>
    /// Runs an asynchronous SDK call to completion on the calling thread.
    /// </summary>
    internal static class AsyncHelpers
    {
        /// <summary>
        /// Starts the task on the thread pool (so no captured context can deadlock it) and waits for its result;
        /// a fault is rethrown as its first inner exception.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> task)
        {
            return Task.Run(task).GetAwaiter().GetResult();
        }
    }
}
