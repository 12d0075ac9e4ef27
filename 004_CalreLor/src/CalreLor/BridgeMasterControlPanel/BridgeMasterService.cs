using System;

namespace CalreLor.BridgeMasterControlPanel
{
    /// <summary>
    /// One row of the control panel: a Windows service, or (IsService false) a helper executable
    /// whose file name is kept in ServiceName and whose folder is ExePath. Delay is the wait in
    /// milliseconds after starting it before the next row is started.
    /// </summary>
    public class BridgeMasterService : System.ServiceProcess.ServiceController
    {
        private string name;
        public string ExePath;
        public int Delay;
        public bool IsService;

        /// <summary>
        /// The service or executable name. Where there is no service manager (Mono on Linux) the
        /// controller cannot take the name; it is kept here and the service calls fail, so the row
        /// shows Not Installed.
        /// </summary>
        public new string ServiceName
        {
            get { return name; }
            set
            {
                name = value;
                try { base.ServiceName = value; }
                catch (NotImplementedException) { }
            }
        }
    }
}
