/*
 * Groups the ItemContainer updates received for one alias under one timestamp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;

using System.ServiceModel;

using System.Xml.Serialization;


using Opc.Ua;
using Resources;
using Resources.Drivers;
using LiteInterfaces;

namespace Resources.Drivers
{
    public struct SubscriptionUpdateCollection
    {
        public string Alias;
        public DateTime TimeStamp;
        public List<ItemContainer> updates;
        public SubscriptionUpdateCollection(DateTime _TimeStamp, string _Alias)
        {
            Alias = _Alias;
            TimeStamp = _TimeStamp;
            // A value built without this constructor has a null list.
            updates = new List<ItemContainer>();
        }
    }
}
