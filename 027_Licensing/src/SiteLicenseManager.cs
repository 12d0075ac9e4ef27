using System;
using System.Collections.Generic;
using System.Linq;
namespace Licensing
{
    /// <summary>
    /// The seats of a site-licence server: the computers (by MAC address) that hold one of the
    /// workstations the site key allows.
    /// </summary>
    public class SiteLicenseManager
    {
        public class LicensedComputer
        {
            public string MacAddress { get; set; }
            public DateTime LastContact { get; set; }
        }

        readonly object m_lock = new object();
        readonly List<LicensedComputer> m_computers = new List<LicensedComputer>();

        /// <summary>
        /// Checks the given licence of this server; Information then holds the result, its type and
        /// its workstation limit.
        /// </summary>
        public SiteLicenseManager(LicenseManager.InformationPack information)
        {
            Information = LicenseManager.GetLicenseInformation(information);
        }

        public LicenseManager.InformationPack Information { get; private set; }

        public int ActiveLicenses
        {
            get { lock (m_lock) return m_computers.Count; }
        }

        /// <summary>
        /// Gives the computer a seat, or renews the one it holds. False when all seats are taken.
        /// </summary>
        public bool AddToLicensedComputers(LicensedComputer computer)
        {
            lock (m_lock)
            {
                LicensedComputer held = Find(computer);
                if (held != null)
                {
                    held.LastContact = computer.LastContact;
                    return true;
                }
                if (m_computers.Count >= Information.LicenseLimit)
                    return false;
                m_computers.Add(computer);
                return true;
            }
        }

        public bool RemoveFromLicensedComputers(LicensedComputer computer)
        {
            lock (m_lock)
            {
                LicensedComputer held = Find(computer);
                return held != null && m_computers.Remove(held);
            }
        }

        /// <summary>
        /// A site client's periodic check: it holds a seat, or takes a free one.
        /// </summary>
        public bool CheckIfLicensed(LicensedComputer computer)
        {
            return AddToLicensedComputers(computer);
        }

        private LicensedComputer Find(LicensedComputer computer)
        {
            return m_computers.FirstOrDefault(c => string.Equals(c.MacAddress, computer.MacAddress, StringComparison.OrdinalIgnoreCase));
        }
    }
}
