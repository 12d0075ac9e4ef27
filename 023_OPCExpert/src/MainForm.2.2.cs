using System.Security.Principal;
using System.ServiceModel;
using System.ServiceProcess;
using System.Windows.Forms;
using AccessPermissions;
using CommonInterfaces;
using ConfigurationClasses;
using DebuggingTools;
using Expert_Server_Configuration;
using ExpertModals;
using HistorianServer.Historian2020;
using Licensing;
using MQTT;
using Resource_Interaction;
using Resources;
using Resources.Drivers;
using Resources.Extensions;
using Resources.InterProcess;
using OPCExpert.Properties;
using System.Net.NetworkInformation;
using System.Collections.Generic;

namespace OPCExpert
{
    public partial class MainForm : Form
    {
        private EComputer m_localcomputer { get; }

        private System.Windows.Forms.ColumnHeader Value;
        /// <summary>
        /// Maps each server tab to its message window. The Archive tab is found by searching these
        /// keys.
        /// </summary>
        private Dictionary<Expert_Server_Configuration.ServerTab, VelraVo.VelraVo> m_UAServers;
        /// <summary>
        /// Holds the last CSVServerOLD set up by the archive methods.
        /// </summary>
        private object AutoAddDatabase;

    }
}
