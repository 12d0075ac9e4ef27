/*
 * An empty serializable class with no state and only a parameterless constructor.
 */
using System;

namespace Resources.UserControls
{
    [Serializable]
    class XmlTreeModbusProperties
    {
        public XmlTreeModbusProperties()
        {
        }
    }
}
