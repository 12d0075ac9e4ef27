using System;
using System.Collections.Generic;
namespace Licensing
{
    /// <summary>
    /// An activation request (EAF) with the activation code issued for it, as the online licence
    /// servers keep and pass it on. ServerList names the licence servers it has passed through.
    /// </summary>
    public class LicenseContainer
    {
        public string EAF { get; set; }
        public string ActivationCode { get; set; }
        public List<string> ServerList { get; set; } = new List<string>();
        public DateTime LastUpdated { get; set; }
    }
}
