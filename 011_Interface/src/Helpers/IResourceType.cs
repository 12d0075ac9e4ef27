/*
 * Lets a plugin node return the datapool Resource it wraps.
 */
using Resources;

namespace Interface.Helpers
{
    public interface IResourceType
    {
        /// <summary>
        /// DataItem returns its EItem; DataFolder returns its constructor's resource.
        /// </summary>
        Resource GetResource();
    }
}
