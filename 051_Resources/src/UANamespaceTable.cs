/*
 * Wraps an existing NamespaceTable and passes updates on to it after one check: the first URI must
 * be the OPC UA namespace.
 */
using System;
using System.Collections.Generic;
using Opc.Ua;


namespace Resources
{
    public class UANamespaceTable : Opc.Ua.NamespaceTable
    {
        /// <summary>
        /// The wrapped table; Update writes its changes here.
        /// </summary>
        private Opc.Ua.NamespaceTable m_base;
        public UANamespaceTable(Opc.Ua.NamespaceTable table)
        {
            m_base = table;
        }


        /// <summary>
        /// Updates the contents of the table
        /// </summary>
        /// <param name="namespaceUris">The new contents of the table</param>
        public void Update(IEnumerable<string> namespaceUris)
        {            
            if (namespaceUris == null) throw new ArgumentNullException("namespaceUris");


            int index = 0;

            foreach (string current in namespaceUris)
            {

                // Only the first URI is compared; an empty sequence passes the check.
                if (index == 0 && current != Opc.Ua.Namespaces.OpcUa)
                {
                    throw new ArgumentException("The first namespace in the table must be the OPC-UA namespace.");
                }

                index++;

                // The loop stops after two entries, so later entries are never examined here.
                if (index == 2)
                {
                    break;
                }
            }

            // update base.
            m_base.Update(namespaceUris);
        }
    }
}
