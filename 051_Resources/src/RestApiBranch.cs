using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Debugging;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using Newtonsoft.Json.Serialization;
using Resources.Extensions;

namespace Resources
{
    // can be a branch or a server
    [XmlRoot(ElementName = "Branch")]
    [Serializable]
    public class RestApiBranch : EBranch, IXmlSerializable
    {
        /// <summary>
        /// When true, browse requests send FullPath as "path" instead of BrowsePath as "id". It is
        /// not saved to XML, so reloaded branches browse by id.
        /// </summary>
        public bool UseFullPath { get; set; } = false;
        public string FullPath { get; set; }
        public string ComputerBrowsePath { get; set; }
        public string ApiComputer { get; set; }
        public bool ApiComputerIsLocal { get; set; } = true;
        public bool ApiUserFriendlyNameSet { get; set; } = false;
        public string ApiServer { get; set; }

      
        public JToken JToken { get; set; }
        public JResource JResource { get; set; }

        /// <summary>
        /// Used by XmlSerializer. Parent is assigned after deserialization by the reading branch.
        /// </summary>
        internal RestApiBranch() : base(null,null) { }

        // constructor for all but RestApiserver
        public RestApiBranch(Resource parent, string name, string browse_path) 
            : base(parent, name)
        {
            this.BrowsePath = browse_path;

        }


        #region RestApiCommunication
        public override List<Resource> Browse()
        {
            RestApiServer restserver = this.Server as RestApiServer;
            if (restserver != null)
            {
                try
                {
                    string url = "browse?";
                    if (UseFullPath)
                    {
                        url = url.AddApiParameter("path", FullPath);
                    }
                    else
                    {
                        url = url.AddApiParameter("id", BrowsePath);
                    }
                    
                    JsonWrapper json = restserver.RestWebClient.GetRequest(url,restserver.BrowseTimeout);
                   
                    // Errors are found by text: any response containing "Browsing Error" is logged
                    // and nothing is parsed.
                    if (json.Data.ToString().Contains("Browsing Error"))
                    {
                        restserver.WriteError(json.Data.ToString());
                    }
                    else
                    {
                        Browse(restserver, json);
                    }
                    
                }
                catch (Exception e)
                {
                    restserver.WriteLog(e);
                }
            }

            List<Resource> returnlist = new List<Resource>();
            returnlist.AddRange(this.Branches.Values.Cast<Resource>().ToList());
            returnlist.AddRange(this.Items.Values.Cast<Resource>().ToList());
            if (this.Items.Count > 0 && this.HasItems != true) this.HasItems = true;
            return returnlist;
        }

        private void Browse(RestApiServer server, JsonWrapper json)
        {
            try
            {
                // Lowercased so the skip checks below compare case-insensitively against
                // lowercased paths.
                string domain = server.Url.ToLower();

                foreach (JResource resource in json.ParseResources())
                {
                    // Items always become children. Other resources are skipped when their path
                    // starts with "http" or "rest api server", contains the server URL, or ends
                    // with "restapiserver", so entries pointing back at the server are not added
                    // as branches.
                    JItem jitem = resource as JItem;
                    if (jitem != null)
                    {
                        // create and append item location from item.path to list
                        RestApiServer.CreateAndAppendChildItem(server, this, jitem);
                    }
                    else
                    {
                        // want the first thing after the server location, we need to keep all html things including the //
                        if (
                                resource.BrowsePath.ToLower().StartsWith("http") == false && 
                                resource.BrowsePath.ToLower().StartsWith("rest api server") == false && 
                                resource.BrowsePath.ToLower().Contains(domain) == false && 
                                resource.BrowsePath.ToLower().EndsWith("restapiserver") == false)
                        {
                            RestApiServer.CreateAndAppendChildBranch(this, resource); // create a child branch with the name of the item and the previous location
                        }
                    }
                }
            }
            catch (Exception e)
            {
                server.WriteLog(e);
            }


        }
        #endregion


        #region XmlSerializer
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            string type = reader.GetAttribute("Type");
            this.Alias = reader.GetAttribute("Alias");
            this.UserFriendlyName = reader.GetAttribute("Name");
            this.BrowsePath = reader.GetAttribute("ID");
            // A missing attribute leaves FullPath null. UseFullPath is not read, so it keeps its
            // default of false.
            this.FullPath = reader.GetAttribute("FullPath");

           
            if (reader.IsEmptyElement)
                return;

            while (reader.Read() && reader.IsStartElement())
            {
                if (reader.Name == "Branch")
                {
                    var newReader = reader.ReadSubtree();
                    newReader.Read();
                    RestApiBranch b = new RestApiBranch();
                    var ser = new XmlSerializer(typeof(RestApiBranch));
                    b = ser.Deserialize(newReader) as RestApiBranch;
                    b.Parent = this;
                    this.Branches.Add(b.GetIdentifier(), b);
                }
                if (reader.Name == "Item")
                {
                    RestApiItem i = new RestApiItem();
                    var ser = new XmlSerializer(typeof(RestApiItem));
                    i = ser.Deserialize(reader) as RestApiItem;
                    i.Parent = this;
                    this.Items.Add(i.GetItemIdentifier(), i);
                }
            }

        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", this.GetType().Name); // need to set the Type property so when the file is deserialized we know what to deserialize the data as
            writer.WriteAttributeString("Alias", this.Alias);
            writer.WriteAttributeString("Name", this.UserFriendlyName);
            writer.WriteAttributeString("ID", this.BrowsePath);
            writer.WriteAttributeString("FullPath", this.FullPath);

            // need to write all sub-branches and items
            foreach (var branch in this.Branches)
            {
                var ser = new XmlSerializer(branch.Value.GetType());
                ser.Serialize(writer, branch.Value);
            }

            foreach (var item in this.Items)
            {
                var ser = new XmlSerializer(item.Value.GetType());
                ser.Serialize(writer, item.Value);
            }
        }
        #endregion


        #region RestBranchNaming
        public void SetApiUserFriendlyName(string name)
        {
            this.UserFriendlyName = name;
            // A null or empty name leaves ApiUserFriendlyNameSet false.
            ApiUserFriendlyNameSet = string.IsNullOrEmpty(this.UserFriendlyName) == false;
        }

        public void SetApiComputer(string computer)
        {
            // Under "Entire Network" the computer comes from the parent's path. An empty argument
            // inherits from the nearest REST API ancestor that has one. A local computer never
            // overwrites ApiComputer.
            if (this.Parent?.Parent?.BrowsePath == "Entire Network")
            {
                if (ComputerIsLocal(this.Parent.BrowsePath))
                {
                    ApiComputerIsLocal = true;
                }
                else
                {
                    ApiComputerIsLocal = false;
                    // "Entire Network->PLANT1" gives "PLANT1".
                    ApiComputer = this.Parent.BrowsePath.Replace("Entire Network->", string.Empty);
                }
            }
            else if (string.IsNullOrEmpty(computer))
            {
                // When no ancestor has ApiComputer set, both properties keep their current values.
                for (Resource pb = this.Parent; pb != null; pb = pb.Parent)
                {
                   
                    RestApiBranch rpb = pb as RestApiBranch;
                    if (rpb != null)
                    {
                        if (!string.IsNullOrEmpty(rpb.ApiComputer))
                        {
                            ApiComputer = rpb.ApiComputer;
                            ApiComputerIsLocal = rpb.ApiComputerIsLocal;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (ComputerIsLocal(computer))
                {
                    ApiComputerIsLocal = true;
                }
                else
                {
                    ApiComputerIsLocal = false;
                    ApiComputer = computer;
                }
            }
        }

        public void SetApiServer(string server = null)
        {
            if (string.IsNullOrEmpty(server))
            {
                // When no ancestor has ApiServer set, ApiServer stays unchanged.
                for (Resource pb = this.Parent; pb != null; pb = pb.Parent)
                {
                    RestApiBranch rpb = pb as RestApiBranch;
                    if (rpb != null)
                    {
                        if (!string.IsNullOrEmpty(rpb.ApiServer))
                        {
                            ApiServer = rpb.ApiServer;
                            break;
                        }
                    }
                }
            }
            else
            {
                ApiServer = server;
            }
        }

        private bool ComputerIsLocal(string computer)
        {
            // Case-insensitive substring test: with machine name "HOST", "host2" also counts as
            // local. A null computer throws.
            return ((computer.ToLower() == "localhost") || computer.ToLower().Contains((System.Environment.MachineName).ToLower()));
        }
        #endregion



    }
}
