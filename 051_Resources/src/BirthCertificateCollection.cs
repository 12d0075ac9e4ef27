/*
 * Assigns each item to a BirthCertificate group of at most Max items sharing a parent, and returns
 * that group's packet id. When no existing group fits, it opens a new group under a fresh id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resources
{
    public class BirthCertificateCollection : IEnumerable<BirthCertificate>
    {
        public int Max { get; }
        private Dictionary<ushort, BirthCertificate> birth_certificates = new Dictionary<ushort, BirthCertificate>();
        /// <summary>
        /// Static, so ids keep counting up across every collection instance, starting at 1.
        /// </summary>
        private static ushort packet_id = 1;
        public BirthCertificateCollection(int max = 200)
        {
            Max = max;
        }

        public ushort Add(EItem item)
        {
            // First fit in dictionary enumeration order: with Max 2 and a fresh counter, three
            // items of one parent get ids 1, 1, 2.
            foreach (var bc in birth_certificates)
            {
                if (bc.Value.MatchParent(item))
                {
                    if (bc.Value.Count < Max)
                    {
                        bc.Value.Add(item);
                        return bc.Key;
                    }
                }
            }
            var packet = packet_id++;
            // The collection initializer calls BirthCertificate.Add, which also sets the new
            // group's Parent from this item.
            birth_certificates[packet] = new BirthCertificate(packet) { item };
            return packet;
        }

        public IEnumerator<BirthCertificate> GetEnumerator() => (IEnumerator<BirthCertificate>)birth_certificates.Values.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
