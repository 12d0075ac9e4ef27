/*
 * Property-change event arguments that also carry the EServer the change refers to; the server is
 * given only through the constructor.
 */
namespace Resources
{
    using System.ComponentModel;

    public class RedundantPropertChanged : PropertyChangedEventArgs
    {
        private EServer m_server;
        public EServer Server
        {
            get
            {
                return m_server;
            }
            private set
            {

            }
        }
        public RedundantPropertChanged(string propertyName, EServer innerserver) : base(propertyName)
        {
            m_server = innerserver;
        }
    }
}
