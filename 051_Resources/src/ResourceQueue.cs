using CommonInterfaces;
using System;

namespace Resources
{
    /// <summary>
    /// Creates a queue used to store messages to send back to the user.
    /// </summary>
    [Serializable()]
    public class ResourceQueue : SafeQueue<ResourceInfo>
    {
        /// <summary>
        /// Enqueues the info if the queue does not already contain it
        /// </summary>
        /// <param name="info"></param>
        public void EnqueueIfUnique(ResourceInfo info)
        {
            // Contains goes through Equals, so a message with the same code and text as one
            // already queued is dropped even if its date or level differ.
            if (Count == 0 || !Contains(info))
            {
                Enqueue(info);
            }
        }

        /// <summary>
        /// Enqueues the given queue of resourceinfo to the existing queue.
        /// </summary>
        /// <param name="resourceInfo"></param>
        public void EnqueueIfUnique(ResourceQueue resourceInfo)
        {
            // This overload dequeues every entry and adds it without any duplicate check, and it
            // empties the queue passed in.
            while (resourceInfo.Count > 0)
            {
                try
                {
                    // A failed dequeue, for example when another thread emptied the source first,
                    // is ignored and the loop checks Count again.
                    ResourceInfo resinfo = resourceInfo.Dequeue();
                    Enqueue(resinfo);
                }
                catch (Exception)
                { }
            }
        }
    }
}
