/*
 * Holds per-server option flags with their defaults, for binary and XML serialization. The
 * XmlInclude attributes let XmlSerializer write and read the listed archive-server option
 * subclasses wherever a ServerOptions is declared.
 */
using System;
using System.Xml.Serialization;

namespace Resources
{
    [Serializable]
    [XmlInclude(typeof(SQLArchiveServer.SqlArchiveServerOptions))]
    [XmlInclude(typeof(MYSQLArchiveServer.MySqlArchiveServerOptions))]
    [XmlInclude(typeof(SQLiteArchiveServer.SqlLiteArchiveServerOptions))]
    [XmlInclude(typeof(MongoDBArchiveServer.MongoDBArchiveServerOptions))]
    public class ServerOptions
    {
        /// <summary>
        /// These private fields back the PollServer, InitialSyncRead and GetPropertiesOnBrowse
        /// properties, so each starts false.
        /// </summary>
        private bool m_pollserver = false;
        private bool m_initialsyncread = false;
        private bool m_getpropertiesonbrowse = false;

        public bool PollServer
        {
            get
            {
                return m_pollserver;
            }
            set
            {
                m_pollserver = value;
            }
        }
        public bool GetPropertiesOnBrowse
        {
            get
            {
                return m_getpropertiesonbrowse;
            }
            set
            {
                m_getpropertiesonbrowse = value;
            }
        }
        public bool OPCBrowse20 { get; set; } = false;
        /// <summary>
        /// GroupEnable and SetValueOnSuccessfulylWrite start true, while the other auto-properties
        /// start false.
        /// </summary>
        public bool GroupEnable { get; set; } = true;
        public bool SetValueOnSuccessfulylWrite { get; set; } = true;
        public bool CacheRead { get; set; } = false;
        public bool SubscriptionRead { get; set; } = false;
        /// <summary>
        /// An integer option that defaults to 0.
        /// </summary>
        public int SubscriptionItemLimit { get; set; } = 0;
        public bool InitialSyncRead {
            get
            {
                return m_initialsyncread;
            }
            set
            {
                m_initialsyncread = value;
            }
        }
    }
}
