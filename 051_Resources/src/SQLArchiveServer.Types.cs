/*
 * Declares two private helper types nested in SQLArchiveServer: a class pairing item-name and
 * value lists with an optional container, and a struct of five strings describing an item.
 */
using Opc.Ua;
using Opc.Ua.Server;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Resources
{
    public partial class SQLArchiveServer : EServer, IBufferedWrite, Resources.InterProcess.IForward, IXmlSerializable
    {
        private class ExcelHistoryValue
        {
            public ItemContainer _GroupContainer;
            public List<string> _GroupItems = new List<string>();
            public List<string> _GroupValues = new List<string>();
            /// <summary>
            /// Keeps the passed list references as given, replacing the empty lists from the field
            /// initializers.
            /// </summary>
            public ExcelHistoryValue(List<string> _items, List<string> _vals, ItemContainer _gropval)
            {
                _GroupItems = _items;
                _GroupValues = _vals;
                _GroupContainer = _gropval;
            }
            /// <summary>
            /// Leaves _GroupContainer null, so readers must check it.
            /// </summary>
            public ExcelHistoryValue(List<string> _items, List<string> _vals)
            {
                _GroupItems = _items;
                _GroupValues = _vals;
            }
        }
        private struct ItemTable
        {
            public string sComputer;
            public string sProgID;
            public string sServerID;
            public string sItemID;
            public string sItemPath;
        }
    }
}
