/*
 * Merges ResourceInfo entries into a queue and skips any entry that the base Contains already
 * reports.
 */
namespace CommonInterfaces
{
    using System;

    [Serializable]
    internal class ResourceQueue : SafeQueue<ResourceInfo>
    {
        public void EnqueueIfUnique(ResourceInfo info)
        {
            if ((base.Count == 0) || !base.Contains(info))
            {
                base.Enqueue(info);
            }
        }

		public void EnqueueIfUnique(ResourceQueue resourceInfo)
        {
            // Drains the source queue; an exception from a dequeue or insert is swallowed, and the
            // loop then tests Count again.
            while (resourceInfo.Count > 0)
            {
                try
                {
                    ResourceInfo info = resourceInfo.Dequeue();
                    EnqueueIfUnique(info);
                }
				catch (Exception)
                {
                }
            }
        }
    }
}
