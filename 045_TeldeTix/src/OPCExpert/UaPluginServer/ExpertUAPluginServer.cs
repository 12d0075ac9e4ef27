/*
 * Hosts a UA server whose address space comes from a plugin node manager plus an
 * alarm-and-condition node manager. CreateMasterNodeManager builds both managers and wires them to
 * this server. It forwards the plugin manager's session-limit and command events to this class's
 * public handlers. It also captures the plugin manager's connect-permission check. ActivateSession
 * later calls that check on each session it can find. It also replaces the base server's
 * certificate validator, reaching the base class's private field through reflection.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;

using Opc.Ua;
using Opc.Ua.Server;
using Opc.Ua.Configuration;
using System.Configuration;
using PlugIn;
using Resources;
using AlarmsConditions;
using TeldeTix.UaPluginServer;
using Resources.ServiceInstallationHelpers;
#endregion

namespace OPCExpert.UaPluginServer
{
    public class ExpertUAPluginServer : StandardServer
    {
        private delegate void CheckSessionPermissionOnConnect(Opc.Ua.Server.Session session);
        public delegate void SessionLimitHit();
        /// <summary>
        /// Null until CreateMasterNodeManager points it at the plugin node manager's
        /// CheckPermissionsConnect, so ActivateSession skips the check for any session activated
        /// before the node managers exist.
        /// </summary>
        CheckSessionPermissionOnConnect CheckConnectionPermissions;

        /// <summary>
        /// The type whose declared fields the m_certificateValidator property searches, so the
        /// lookup targets the base class's private field rather than anything on this subclass.
        /// </summary>
        System.Type m_type = typeof(ServerBase);

        /// <summary>
        /// Instance plus NonPublic is what lets GetField find a private instance field; Static and
        /// Public widen the search without affecting that.
        /// </summary>
        private static System.Reflection.BindingFlags m_flags =
            System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.Static |
            System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.NonPublic;
        
        System.Reflection.FieldInfo _fieldInfo = null;
        /// <summary>
        /// Reads and writes the private m_certificateValidator field of ServerBase by reflection,
        /// caching the FieldInfo in _fieldInfo after the first lookup. If GetField finds no such
        /// field it returns null and either accessor throws; the only caller shown,
        /// CreateMasterNodeManager, catches that.
        /// </summary>
        CertificateValidator m_certificateValidator
        {
            get
            {
                if (_fieldInfo == null)
                {
                    _fieldInfo = m_type.GetField("m_certificateValidator", m_flags);
                }
                return (CertificateValidator)_fieldInfo.GetValue(this);
            }
            set
            {
                if (_fieldInfo == null)
                {
                    _fieldInfo = m_type.GetField("m_certificateValidator", m_flags);
                }
                _fieldInfo.SetValue(this, value);
            }
        }

        System.Configuration.Configuration exe_configuration;
        /// <summary>
        /// Keeps the exe configuration so CreateMasterNodeManager can hand it to the plugin node
        /// manager; nothing is read from it here.
        /// </summary>
        public ExpertUAPluginServer(Configuration execonfiguration) : base()
        {
            exe_configuration = execonfiguration;
        }

        ApplicationConfiguration application_configuration;
        public System.EventHandler UAPluginServerCommandRequest;
        public event SessionLimitHit SessionLimit ;

        protected override void OnNodeManagerStarted(Opc.Ua.Server.IServerInternal server)
        {
            base.OnNodeManagerStarted(server);
        }

        private void CertificateValidator_CertificateValidation(Opc.Ua.CertificateValidator sender, Opc.Ua.CertificateValidationEventArgs e)
        {

        }

        /// <summary>
        /// Base activation runs first, so the session's identity is already applied when the
        /// permission check sees it. The session is found by the request's authentication token. A
        /// lookup that throws or returns null simply skips the check. The base response is returned
        /// unchanged whatever the check does.
        /// </summary>
        public override ResponseHeader ActivateSession(RequestHeader requestHeader, SignatureData clientSignature, SignedSoftwareCertificateCollection clientSoftwareCertificates, StringCollection localeIds, ExtensionObject userIdentityToken, SignatureData userTokenSignature, out byte[] serverNonce, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            var response = base.ActivateSession(requestHeader, clientSignature, clientSoftwareCertificates, localeIds, userIdentityToken, userTokenSignature, out serverNonce, out results, out diagnosticInfos);

            Session sess = null;
            try
            {
                sess = ServerInternal.SessionManager.GetSession(requestHeader.AuthenticationToken);                
            }
            catch (Exception )
            {                
            }

            if (sess != null)
            {
                if (CheckConnectionPermissions != null)
                    CheckConnectionPermissions(sess);
            }

            return response;


        }
        
        protected override MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration)
        {
           
            Opc.Ua.Utils.Trace("Creating the Node Managers.");

            List<INodeManager> nodeManagers = new List<INodeManager>();

            // create the custom node managers.
            PluginNodeManager pluginmanager = new PluginNodeManager(server, configuration, exe_configuration);
            // Stored for use by the certificate validator built just below.
            application_configuration = configuration;
            try
            {
                // Swaps a UACertificateValidator built from the application configuration into the
                // base server's validator field. Any failure, including the reflected field not
                // being found, leaves the base validator in place.
                m_certificateValidator = new UACertificateValidator(application_configuration);
            }
            catch (Exception  )
            {                
            }
           pluginmanager.SessionLimit += new PluginNodeManager.SessionLimitHit(Pluginmanager_SessionLimit);
            // Removing before adding keeps this handler subscribed at most once on the manager, so
            // one command request raises UAPluginServerCommandRequest once.
            pluginmanager.PluginNodeManagerCommandRequest -= Pluginmanager_CommandRequest;
            pluginmanager.PluginNodeManagerCommandRequest += Pluginmanager_CommandRequest;
          
          
           // From here on, ActivateSession routes every found session through the plugin manager's
           // connect check.
           CheckConnectionPermissions = new CheckSessionPermissionOnConnect(pluginmanager.CheckPermissionsConnect);
            nodeManagers.Add(pluginmanager);
            
            // The alarm manager is given the plugin manager, so the plugin manager must be created
            // first. Both are passed to MasterNodeManager in list order.
            AlarmConditionServerNodeManager alarmmanager = new AlarmConditionServerNodeManager(server, pluginmanager, configuration);
            nodeManagers.Add(alarmmanager);
                        
            return new MasterNodeManager(server, configuration, null, nodeManagers.ToArray());

        }

        private void Pluginmanager_CommandRequest(object sender, EventArgs e)
        {
            // Re-raises with the plugin manager's original sender and arguments; nothing happens
            // when no handler is attached.
            UAPluginServerCommandRequest?.Invoke(sender, e);

        }

        private void Pluginmanager_SessionLimit()
        {
            if (SessionLimit != null)
                SessionLimit();
        }

        protected override ServerProperties LoadServerProperties()
        {
            ServerProperties properties = new ServerProperties();

            properties.ManufacturerName = "Sample Industrial Academy";
            properties.ProductName = "OPC Expert UA Server";
            properties.ProductUri = "http://opcfoundation.org/LORSATO/UAPlugin/v1.0";
            // Version, build number and build date are taken from the assembly metadata, so they
            // change with each build without editing this method.
            properties.SoftwareVersion = Utils.GetAssemblySoftwareVersion();
            properties.BuildNumber = Utils.GetAssemblyBuildNumber();
            properties.BuildDate = Utils.GetAssemblyTimestamp();
                        
            return properties;
        }
        
    }
}
