/*
 * Models a network workgroup that finds computers through the Win32 NetServerEnum call and keeps
 * one EComputer child for each name in the Computers collection. Browse runs discovery:
 * getNetworkComputers copies names out of an unmanaged buffer, and Browse adds a child only for
 * names that ComputerExists does not report. EnumerateResources and Delete both work through the
 * same Computers collection. A discovery failure goes to CheckException, so Browse still returns
 * the children already known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.ComponentModel;


namespace Resources
{
    [Serializable]
    public class EWorkGroup :ENetwork
    {
#region ConstructorsDestructor

        public EWorkGroup (Resource parent, string sname)
            : base(parent, sname)
        {
            
    }

#endregion
       
        #region Methods

        /// <summary>
        /// Get all the computers in the work group
        /// </summary>
        /// <returns></returns>
        public override List<Resource> EnumerateResources()
        {
            // Builds a depth-first list with this workgroup first, followed by each computer's own
            // enumeration in order. For computers A and B the result is [workgroup, A's list...,
            // B's list...].
            List<Resource> resources = new List<Resource>();
            List<Resource> childResources = new List<Resource>();
 
            resources.Add(this as Resource);
            foreach (EComputer c in this.Computers)
            {
                childResources.Add(c as Resource);
            }
            foreach (Resource r in childResources)
            {
                resources.AddRange(r.EnumerateResources());
            }
            return resources;
        }

        public override object ShallowCopy()
        {
            return this.MemberwiseClone();
        }

        public override List<Resource> Browse()
        {

            List<string> computers = new List<string>();
            // If discovery throws, the name list stays empty and the existing Computers collection
            // is returned unchanged.
            try
            {
                computers = getNetworkComputers();
            }
            catch (Exception ex)
            {
                CheckException(ex, false);
            }

            foreach (string name in computers)
            {
                // The existence check means repeated Browse calls do not add a second child for a
                // name that is already present.
                if (!ComputerExists(name))
                {
                    Resource c = new EComputer(this, name);
                    this.Computers.Add(c as EComputer);
                }
            }

            List <Resource> browse = new List<Resource> ();
            browse.AddRange(this.Computers.Cast<Resource> ());

            return browse;
        }
   
        public override void Delete()
        {
            // Each child deletes itself before the collection is cleared. Clearing happens after
            // the loop because changing a list during foreach throws.
            foreach (EComputer c in Computers)
            {
                c.Delete();
            }
            Computers.Clear();
        }
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            base.OnPropertyChanged(sender, edata);
        }
        /// <summary>
        /// get a list of computer names from the network using NetServerEnum API
        /// </summary>
        /// <returns> a list of string</returns>
        private List<string> getNetworkComputers()
        {
            List<string> computers = new List<string>();

            // A value of -1 lets NetServerEnum allocate a buffer large enough for every entry. The
            // type mask 1|2 = 3 asks for both workstations and servers.
            int MAX_PREFERRED_LENGTH = -1;
            int SV_TYPE_WORKSTATION = 1;
            int SV_TYPE_SERVER = 2;
            IntPtr buffer = IntPtr.Zero;
            IntPtr tmpBuffer = IntPtr.Zero;
            int entriesRead = 0;
            int totalEntries = 0;
            int resHandle = 0;
            int sizeofINFO = Marshal.SizeOf(typeof(_SERVER_INFO_100));

            try
            {
                // Level 100 fills the buffer with _SERVER_INFO_100 records, and UserFriendlyName
                // is passed as the domain to search. A nonzero return leaves the list empty.
                int ret = NetServerEnum(null, 100, ref buffer, MAX_PREFERRED_LENGTH,
                    out entriesRead,
                    out totalEntries, SV_TYPE_WORKSTATION | SV_TYPE_SERVER, UserFriendlyName, out resHandle);

                if (ret == 0)
                {
                    for (int i = 0; i < entriesRead; i++)
                    {
                        // Entry i starts at buffer + i*sizeofINFO. For example, if sizeofINFO were
                        // 16, entry 2 would start at byte 32.
                        tmpBuffer = new IntPtr(buffer.ToInt64() + (i * sizeofINFO));
                        _SERVER_INFO_100 svrInfo = (_SERVER_INFO_100)
                            Marshal.PtrToStructure(tmpBuffer, typeof(_SERVER_INFO_100));

                        Debugging.LogTrace.WriteInfo("C++ Output: " + svrInfo.sv100_name);
                        computers.Add(svrInfo.sv100_name);

                    } //for
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs even on failure and releases the buffer that NetServerEnum allocated.
                // PtrToStructure has already copied each name into a managed string, so freeing
                // the buffer afterwards is fine.
                NetApiBufferFree(buffer);
            }
            return computers;
        }

        #endregion

        #region DllCals
        [DllImport("Netapi32", CharSet = CharSet.Auto, SetLastError = true), SuppressUnmanagedCodeSecurity]
        protected static extern int NetServerEnum(
            string ServerNane, // must be null
            int dwLevel,
            ref IntPtr pBuf,
            int dwPrefMaxLen,
            out int dwEntriesRead,
            out int dwTotalEntries,
            int dwServerType,
            string domain, // null for login domain
            out int dwResumeHandle
            );
        [DllImport("Netapi32", SetLastError = true), SuppressUnmanagedCodeSecurity]
        protected static extern int NetApiBufferFree(IntPtr pBuf);
        #endregion

        /// <summary>
        /// The field order must match the native record, a platform id followed by a wide-string
        /// name pointer, because PtrToStructure reads the fields sequentially.
        /// </summary>
        protected struct _SERVER_INFO_100
        {
            internal int sv100_platform_id;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string sv100_name;
        }
    }
}
