/*
 * Groups items that share a parent under a ushort key and encodes them as one Sparkplug B payload;
 * BirthCertificateCollection decides membership through MatchParent and fills the group through
 * Add.
 */
using System.Collections.Generic;
using System.Linq;

namespace Resources
{
    public class BirthCertificate : IGrouping<ushort, EItem>
    {
        public ushort Key { get; }
        public int Count { get => elements.Count; }
        public Resource Parent { get; private set; }

        private List<EItem> elements = new List<EItem>();
        public BirthCertificate(ushort key)
        {
            Key = key;
        }

        public IEnumerator<EItem> GetEnumerator() => (IEnumerator<EItem>)elements.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A group with no Parent yet accepts any item; once Parent is set, only items with that
        /// same Parent match.
        /// </summary>
        public bool MatchParent(EItem item)
        {
            if (Parent == null)
            {
                return true;
            }
            return Parent == item.Parent;
        }

        public void Add(EItem item)
        {
            // The first non-null parent is kept, and later items never replace it.
            Parent = Parent ?? item.Parent;
            elements.Add(item);
        }

        public Org.Eclipse.Tahu.Protobuf.Payload GetPayload()
        {
            return SparkplugB.InProcEncodeSnapshot(elements, false);
        }

    }
}
