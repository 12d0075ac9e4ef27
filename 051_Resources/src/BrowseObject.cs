/*
 * Pairs a resource's runtime type with a name as one step of a directory path; Equals keeps
 * reference equality.
 */
using System;

namespace Resources
{
    [Serializable]
    public class BrowseObject
    {
        public BrowseObject(Type type, string name)
        {
            ResourceType = type;
            Name = name;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public Type ResourceType;
        public string Name;
    }
}
