using Interface.Implimentations;
using Opc.Ua;
using PlugIn;
using Resources;
using Resources.InterProcess;
using System;
using System.Collections.Generic;

namespace Interface.Helpers
{
    public static class StaticHelpers
    {
        /// <summary>
        /// Maps each resource one to one and keeps the input order, so the result lines up index by
        /// index with resourcechildren. An unsupported resource type throws and aborts the whole
        /// list.
        /// </summary>
        public static List<IDeviceChild> CreateDeviceChildren(Resources.InterProcess.DataPool datapool, List<Resource> resourcechildren)
        {
            var ldevicechildren = new List<IDeviceChild>();
            foreach (Resource resourcechild in resourcechildren)
            {
                IDeviceChild devicechild = CreateDeviceChild(datapool, resourcechild);
                ldevicechildren.Add(devicechild);
            }
            return ldevicechildren;
        }
        public static IDeviceChild CreateDeviceChild(Resources.InterProcess.DataPool datapool, Resource resource)
        {
            IDeviceChild thechild = null;
            //add them as the appropriate type
            if (resource is ENetwork || resource is EComputer || resource is EServer || resource is EBranch)
            {
                thechild = new DataFolder(datapool, resource);
            }
            else if (resource is EItem)
            {
                thechild = new DataItem(datapool, resource as EItem);
                // The checks run in order and the last match wins: a historized UA item is typed
                // HistoricalItem even when its parent is a UA item, and CSV, SQL and HDA items are
                // always HistoricalItem (the host lets a client read the history of these alone).
                if (resource is UAItem && resource.Parent is UAItem)//scalars
                    thechild.Type = ChildType.VariableType;
                if (resource is UAItem && (resource as UAItem).HasHistoricalData())
                {
                    thechild.Type = ChildType.HistoricalItem;
                }
                if (resource is CSVItem || resource is SQLItem || resource is HDAItem)
                    thechild.Type = ChildType.HistoricalItem;
            }
            else
                throw new NotImplementedException($"The resource type of {resource.GetType().Name} is not supported.");

            // The type definition comes from the resource's runtime type, not from the child type
            // chosen above.
            thechild.TypeDefinition = Resource.GetTypeID(resource.GetType());
            return thechild;
        }
    }
}
