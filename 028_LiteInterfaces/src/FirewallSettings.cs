using System;
using System.Windows.Forms;

namespace LiteInterfaces
{
    public class FirewallSettings
    {
        private static Guid Guid = new Guid("{304CE942-6E39-40D8-943A-B913C40C9CD4}");
        private object m_instance;

        private static Type FwPolicy2Type;
        /// <summary>
        /// Created on the first Enabled call, inside its try, so where the FwPolicy2 class cannot
        /// be had (no COM activation under Mono) Enabled returns null instead of the constructor
        /// throwing.
        /// </summary>
        private dynamic m_policy;

        // Test method
        private void Test()
        {
            dynamic fwMgr = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("{304CE942-6E39-40D8-943A-B913C40C9CD4}")));
            if (fwMgr == null)
                return;
            dynamic localPolicy = fwMgr.LocalPolicy;

            // Get domain profile
            dynamic profile = localPolicy.GetProfileByType(NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_DOMAIN);
            var profileType = profile.Type;

            // Get Firewall Profile
            localPolicy.GetProfileByType(NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_CURRENT);
            // This reads the domain profile again, because the result of the call above is
            // discarded.
            profileType = profile.Type;
            dynamic current = localPolicy.CurrentProfile;
            var currentType = current.Type;

            dynamic policy2 = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            if (policy2 == null)
                return;

            var profileTypes = policy2.CurrentProfileTypes();

            policy2.FirewallEnabled(profileTypes);
            foreach (dynamic rule in policy2.Rules)
            {
                rule.Profiles();
                if (rule.Name == "My firewall rule")
                {
                }
            }


        }

        /// <summary>
        /// The order gives domain 0, standard 1, current 2, matching the values that
        /// GetProfileByType receives.
        /// </summary>
        public enum NET_FW_PROFILE_TYPE_
        {
            NET_FW_PROFILE_DOMAIN,
            NET_FW_PROFILE_STANDARD,
            NET_FW_PROFILE_CURRENT,
            NET_FW_PROFILE_TYPE_MAX
        }

        /// <summary>
        /// Values are bit flags so profiles can be combined; for example, domain plus public is 1 |
        /// 4 = 5.
        /// </summary>
        public enum NET_FW_PROFILE_TYPE2_
        {
            NET_FW_PROFILE2_DOMAIN = 1,
            NET_FW_PROFILE2_PRIVATE = 2,
            NET_FW_PROFILE2_PUBLIC = 4,
            NET_FW_PROFILE2_ALL = 2147483647,
        }

        /// <summary>
        /// Determines whether the Windows Firewall is enabled for the current execution context.
        /// </summary>
        /// <returns>True if firewall is enabled, false if it is disabled, null if it cannot be determined</returns>
        public bool? Enabled()
        {

            try
            {

                // Enabled reports on every current profile at once; the Test method below passes
                // the same bitmask to FirewallEnabled.
                // Mono aborts the whole runtime on a COM activation outside Windows instead of throwing.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    throw new PlatformNotSupportedException("The firewall's COM classes exist only on Windows.");
                m_instance = m_instance ?? Activator.CreateInstance(Type.GetTypeFromCLSID(Guid));
                m_policy = m_policy ?? Activator.CreateInstance(FwPolicy2Type = FwPolicy2Type ?? Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                return m_policy.FirewallEnabled(m_policy.CurrentProfileTypes());

            }
            catch (Exception)
            {
                // Any COM or dynamic binding failure becomes null, so callers must treat null as
                // unknown rather than disabled.
                return null;
            }

        }
    }
}
