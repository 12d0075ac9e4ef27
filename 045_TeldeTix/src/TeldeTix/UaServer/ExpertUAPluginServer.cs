using System.Collections.Generic;
using System.Linq;
using Opc.Ua.Server;
using Opc.Ua;
using Opc.Ua.Bindings;
using System.Windows.Forms;
using PlugIn;
using System.Xml.Serialization;


namespace TeldeTix.UaServer
{
    public class ExpertUAPluginServer: StandardServer
    {
        public string Exefilelocation { get; set; }= null;
        public ExpertUAPluginServer()
            : base()
        {

        }
        protected override void OnNodeManagerStarted(Opc.Ua.Server.IServerInternal server)
        {
            this.CertificateValidator.CertificateValidation += new CertificateValidationEventHandler(CertificateValidator_CertificateValidation);
            base.OnNodeManagerStarted(server);

        }


        void CertificateValidator_CertificateValidation(CertificateValidator sender, CertificateValidationEventArgs e)
        {
            e.Accept = false;
        }


        public delegate void SessionLimitHit();

        public event SessionLimitHit SessionLimit;




        protected override MasterNodeManager CreateMasterNodeManager(Opc.Ua.Server.IServerInternal server, Opc.Ua.ApplicationConfiguration configuration)
        {
#if (!OPCUA_TRACE_DISABLED)
                Utils.Trace("Creating the Node Managers.");             

#endif

            List<Opc.Ua.Server.INodeManager> nodeManagers = new List<INodeManager>();
            // create the custom node managers.
            PluginNodeManager pluginmanager = new PluginNodeManager(server, configuration,Exefilelocation);
            pluginmanager.SessionLimit += new PluginNodeManager.SessionLimitHit(Pluginmanager_SessionLimit);

            nodeManagers.Add(pluginmanager);


            // create master node manager.
            return new MasterNodeManager(server, configuration, null, nodeManagers.ToArray());
        }

        private void Pluginmanager_SessionLimit()
        {
            if (this.SessionLimit != null)
                this.SessionLimit();
        }

        protected override ServerProperties LoadServerProperties()
        {
            ServerProperties properties = new ServerProperties();
            properties.ManufacturerName = "Example Automation Academy";
            properties.ProductName = "OPC Expert UA Server";
            properties.ProductUri = "http://opcfoundation.org/LORSATO/UAPlugin/v1.0";
            properties.SoftwareVersion = Utils.GetAssemblySoftwareVersion();
            properties.BuildNumber = Utils.GetAssemblyBuildNumber();
            properties.BuildDate = Utils.GetAssemblyTimestamp();
            return properties;
        }

    }

}
