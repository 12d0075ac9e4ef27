/*
 * Models one network node in a resource tree and fills it with the workgroups and computers found
 * under it through Active Directory Services (System.DirectoryServices). Browse goes down one
 * level only: from "Entire Network" it lists the WinNT: root and adds a workgroup for each child,
 * and from any other name it lists that entry and adds a computer for each child. Children already
 * held are skipped, so Browse can be called again to pick up new entries. GetChildResources and
 * EnumerateResources read the two lists, and Delete takes them down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.DirectoryServices;
using Debugging;
using System.Management;

namespace Resources
{
    [Serializable()]
    public class ENetwork : Resource
    {
        public List<EWorkGroup> Workgroups { get; private set; }
        public List<EComputer> Computers { get; private set; }
        
        /// <summary>
        /// DirectoryPath starts as a copy of the parent's entries and then gets this node appended,
        /// so it reads from the root down to this network; BrowsePath and UserFriendlyName both
        /// take the name passed in.
        /// </summary>
        public ENetwork(Resource parent, string sname)
        {
            Parent = parent;
            UserFriendlyName = sname;
            BrowsePath = sname;
            if (parent != null)
                DirectoryPath.AddRange(parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(this.GetType(), UserFriendlyName));

            Workgroups = new List<EWorkGroup>();
            Computers = new List<EComputer>();
        }

        /// <summary>
        /// Builds a new list with computers first and then workgroups, so callers can change the
        /// list they get back without touching the stored ones.
        /// </summary>
        public override List<Resource> GetChildResources()
        {
            List<Resource> lichildren = new List<Resource>();
            foreach (var node in Computers)
            {
                lichildren.Add(node);
            }
            foreach (var node in Workgroups)
            {
                lichildren.Add(node);
            }
            return lichildren;
        }

        /// <summary>
        /// Returns this node first and then each child's own EnumerateResources, which flattens the
        /// subtree depth-first with computers before workgroups.
        /// </summary>
        public override List<Resource> EnumerateResources()
        {
            List<Resource> lichildren = new List<Resource>();
            List<Resource> licdescendants = new List<Resource>();
            lichildren.Add(this);

            foreach (var node in Computers)
            {
                licdescendants.Add(node);
            }
            foreach (var node in Workgroups)
            {
                licdescendants.Add(node);
            }
            foreach (Resource d in licdescendants)
            {
                lichildren.AddRange(d.EnumerateResources());
            }
            return lichildren;
        }

        public override string ToString()
        {
            string returnstring = "";
            returnstring += base.ToString();
            returnstring += $"Workgroup = {(Workgroups == null ? "null" : Workgroups.ToString())}";
            returnstring += Environment.NewLine;
            returnstring += $"Computer = {(Computers == null ? "null" : Computers.ToString())}";
            returnstring += Environment.NewLine;

            return returnstring;
        }

        /// <summary>
        /// MemberwiseClone copies references only, so the copy and the original share the same
        /// Workgroups and Computers lists.
        /// </summary>
        public override object ShallowCopy()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Workgroups are deleted and cleared before computers; the computers loop runs over a
        /// ToList snapshot, so it keeps going even if a computer's Delete changes the Computers
        /// list.
        /// </summary>
        public override void Delete()
        {
            //Delete the workgroups here
            foreach (EWorkGroup node in Workgroups)
            {
                node.Delete();
            }
            Workgroups.Clear();
            //Delete the computers here
            foreach (EComputer node in Computers.ToList())
            {
                node.Delete();
            }
            Computers.Clear();
        }

        /// <summary>
        ///Expands one level deep for the computer
        ///So only the computers within a workgroup
        ///Or only the workgroups on the Entire Netowrk
        /// </summary>
        /// <returns></returns>
        public override List<Resource> Browse()
        {
            // "Entire Network" maps to the WinNT: provider root; any other name is passed to
            // DirectoryEntry as its path unchanged.
            var directory = UserFriendlyName == "Entire Network"? new DirectoryEntry("WinNT:"): new DirectoryEntry(UserFriendlyName);

            foreach (DirectoryEntry deEntry in directory.Children)
            {
                // Leaves out the Schema container, which sits among the real children.
                if (deEntry.Name != "Schema")
                {
                    // The schema class of the entry being browsed, not of the child, decides the
                    // kind of child: a Domain holds computers and a Namespace holds workgroups.
                    if (directory.SchemaClassName == "Domain")
                    {
                        // The exists check keeps repeated browses from adding the same computer
                        // twice.
                        if (!ComputerExists(deEntry.Name))
                        {
                            Resource s = new EComputer((Resource)this, deEntry.Name);
                            Computers.Add(s as EComputer);
                        }
                    }
                    else if (directory.SchemaClassName == "Namespace")
                    {
                        if(!WorkGroupExists(deEntry.Name))
                        {

                            var test = new EWorkGroup(this, deEntry.Name);
                            Resource test1 = (Resource) test;
                            Workgroups.Add(test1 as EWorkGroup);
                        }
                    }
                }
            }

            //Combine the list of Computer and Workgroups
            List<Resource> branches = new List<Resource>();
            // Returns every child known so far, including those from earlier browses, not only the
            // ones added by this call; Browsed is true only when at least one child is held.
            branches.AddRange(Computers.Cast<Resource>());
            branches.AddRange(Workgroups.Cast<Resource>());
            Browsed = branches.Count != 0;
            return branches;
        }


        /// <summary>
        /// Runs a WMI query for Win32_ComputerSystem on the local root\CIMV2 namespace and writes
        /// each result's Workgroup value to the console.
        /// </summary>
        private List<string> GetNetworkComputersNew()
        {
            List<string> computers = new List<string>();
            ManagementObjectSearcher s = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");
            ManagementObject mObj;
            foreach (ManagementObject mObj_loopVariable in s.Get())
            {
                mObj = mObj_loopVariable;
                System.Console.WriteLine(mObj["Workgroup"]);
            }
            return computers;
        }
        
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            base.OnPropertyChanged(sender, edata);
        }

        /// <summary>
        /// Exact, case-sensitive match on BrowsePath.
        /// </summary>
        protected bool WorkGroupExists(string Workgrouppath)
        {
            foreach (EWorkGroup item in Workgroups)
                if (item.BrowsePath == Workgrouppath)
                    return true;
            return false;
        }

        /// <summary>
        /// A local computer entry is matched against Environment.MachineName rather than its
        /// BrowsePath, so browsing the local machine's own name finds the local entry; other
        /// entries match on BrowsePath.
        /// </summary>
        protected bool ComputerExists(string sComputerPath)
        {
            foreach (EComputer item in Computers)
                if (item.IsLocal)
                {
                    if (Environment.MachineName == sComputerPath)
                        return true;
                }
                else if (item.BrowsePath == sComputerPath)
                    return true;

            return false;
        }
    }
}
