using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace Resources
{
    [Serializable]
    [XmlRootAttribute(ElementName = "Item")]
    public class RestApiItem : EItem, IXmlSerializable
    {
        public string ApiBrowsePath { get => BrowsePath; }

        /// <summary>
        /// This and JResource are excluded from binary serialization and not written by WriteXml,
        /// so both are null after loading.
        /// </summary>
        [field: NonSerialized()]
        public JToken JToken { get; set; } = null;

        [field: NonSerialized()]
        public JResource JResource { get; set; } = null;

        /// <summary>
        /// Needed by XmlSerializer; ReadXml fills the fields afterwards.
        /// </summary>
        public RestApiItem() : base(null, null) { }

        public RestApiItem(Resource parent, string browsepath, ItemProperties properties) : base(parent, properties)
        {
            this.UserFriendlyName = properties.Description;
            this.BrowsePath = browsepath;

            if (parent != null)
                this.DirectoryPath.AddRange(parent.DirectoryPath);

            // The item's own entry goes after the parent's path, using the name set above.
            this.DirectoryPath.Add(new BrowseObject(GetType(), this.UserFriendlyName));

            // Only the first item registered for a browse path is kept in the server dictionary;
            // later items with the same path are not added. BrowsePath must be set before this and
            // must not be null, as Dictionary rejects null keys.
            if(this.Server is RestApiServer restServer)
            {
                if (!restServer.ItemPathDictionary.ContainsKey(this.BrowsePath))
                {
                    restServer.ItemPathDictionary[this.BrowsePath] = this;
                }
            }
        }

        public override ItemProperties Read()
        {
            return Properties;
        }

        public override InterProcess.Excelxml.CsvFile GetRecord(List<InterProcess.Excelxml.ExcelColumns.Column> standardcolumns = null)
        {
            // Exported records carry no source location.
            var csv = base.GetRecord(standardcolumns);
            if (csv.SourceItemLocation != null)
                csv.SourceItemLocation = null;
            return csv;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            string type = reader.GetAttribute("Type");
            Alias = reader.GetAttribute("Alias");
            UserFriendlyName = reader.GetAttribute("Name");
            this.BrowsePath = reader.GetAttribute("ID");
            this.Properties = new ItemProperties();
            // Type.GetType resolves names like "System.Int32" without an assembly name, but
            // returns null for types outside this assembly and mscorlib unless the name is
            // assembly-qualified. A missing attribute makes it throw.
            this.Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));
            if (!string.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
                this.Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Alias", Alias);
            // Saved from GetOriginalName and read back into UserFriendlyName.
            writer.WriteAttributeString("Name", GetOriginalName);
            writer.WriteAttributeString("ID", BrowsePath);
            // DataType must be set before saving, since a null type makes ToString throw.
            writer.WriteAttributeString("DataType", Properties.DataType.ToString());
            // An UpdateRate of -1 is not written, so ReadXml keeps the default on load.
            if (Properties.UpdateRate != -1)
                writer.WriteAttributeString("UpdateRate", Properties.UpdateRate.ToString());
        }

        /// <summary>
        /// True for "localhost" or any name containing this machine's name, compared
        /// case-insensitively, so a fully qualified local name also matches. computer must not be
        /// null.
        /// </summary>
        bool ComputerIsLocal(string computer)
        {
            return computer.ToLower() == "localhost" || computer.ToLower().Contains(System.Environment.MachineName.ToLower());
        }

        /// <summary>
        /// Stores the reading without the stale check that the other overloads apply.
        /// </summary>
        public void SetProperties(object value, uint quality, DateTime timestamp)
        {
            ItemProperties prop = Properties;
            prop.Value = value;
            prop.SetQuality(quality);
            prop.SourceTimestamp = timestamp;
            base.SetProperties(prop);
        }

        public void SetApiComputer(string computer)
        {
        }

        public void SetApiServer(string server = null)
        {
        }

        /// <summary>
        /// Local writes are stored with good DA quality and the local current time, and always
        /// return true.
        /// </summary>
        public bool SetValue(object value)
        {
            ItemProperties prop = Properties;
            prop.Value = value;
            prop.SetQuality((uint)Opc.Da.qualityBits.good);
            prop.UseStatusCode = false;
            prop.SourceTimestamp = DateTime.Now;
            base.SetProperties(prop);
            return true;
        }

        /// <summary>
        /// Applies a value, quality and timestamp record. SourceTimestamp, ServerTimestamp and
        /// StatusCode must have values, because reading Value of an empty nullable throws.
        /// </summary>
        public bool SetProperties(Resources.JItemVQT vqt)
        {
            ItemProperties prop = Properties;
            prop.Value = vqt.Value;
            if (vqt.UseStatusCode.HasValue)
            {
                prop.UseStatusCode = vqt.UseStatusCode.Value;
            }
            if (prop.DataType == null || prop.DataType.Name.Contains("Unknown"))
            {
                var datatype = vqt.Datatype;
                if (datatype.ToString() != "UnknownType")
                {
                    // Short names get the System prefix, so "Int32" becomes "System.Int32".
                    // Type.GetType returns null for a name it cannot resolve, which leaves the
                    // type unknown for the next update.
                    prop.DataType = Type.GetType(!datatype.ToString().StartsWith("System.") ? $"System.{datatype.ToString()}" : datatype.ToString());
                }
            }
            if (prop.UseStatusCode)
            {
                prop.StatusCode = new StatusCode(vqt.StatusCode.Value);
            }
            else
            {
                prop.UseStatusCode = false;
                prop.SetQuality(vqt.StatusCode.Value);
            }

            // A reading with DA quality badLastKnownValue whose source timestamp is older than the
            // stored one is rejected with false and nothing is stored, so an out-of-date value
            // cannot overwrite a fresher one.
            int ServerTimecompare = DateTime.Compare(vqt.SourceTimestamp.Value, Properties.SourceTimestamp);
            if (!prop.UseStatusCode && prop.GetQuality() == (uint)Opc.Da.qualityBits.badLastKnownValue && ServerTimecompare < 0)              
            {
                return false;// Server time may have updated... we want the latest from device by urgency of alarm
            }

            //Changed from getting the value directly through RestApi to getting it as rows, value then came as string
            //First time after server appplication start Value change may not have occured so it has to accpet the value.
            if(ServerTimecompare == 0)
            {
                // A reading with the same source timestamp is accepted only once the data type is
                // known; while the type is still unknown it is dropped.
                if (prop.DataType == null || prop.DataType.Name.Contains("Unknown"))
                {
                    return false;
                }
            }

            prop.SourceTimestamp = vqt.SourceTimestamp.Value;
            prop.ServerTimestamp = vqt.ServerTimestamp.Value;
            base.SetProperties(prop);
            return true;
        }

        /// <summary>
        /// Applies a REST row held as a JToken. Timestamps are written only after the stale and
        /// type checks pass, so a rejected row leaves the stored timestamps untouched.
        /// </summary>
        public bool SetProperties(JToken token)
        {

            ItemProperties prop = Properties;
            // Value is kept as the token's text, so a JSON 42 is stored as "42".
            prop.Value = token["Value"]?.ToString();

            if (prop.DataType == null || prop.DataType.Name.Contains("Unknown"))
            {
                // Datatype must be present while the type is unknown, since a missing key makes
                // ToString throw.
                var datatype = token["Datatype"].ToString();
                if (datatype.ToString() != "UnknownType")
                {
                    prop.DataType = Type.GetType(!datatype.ToString().StartsWith("System.") ? $"System.{datatype.ToString()}" : datatype.ToString());
                }
            }

            // A boolean UseStatusCode selects the OPC UA status code path, and StatusCode must
            // then be present and numeric or the conversion throws. Otherwise DA quality is used,
            // good when Quality is missing or not an unsigned integer.
            if (bool.TryParse(token["UseStatusCode"]?.ToString(), out bool useStatusCode))
            {
                prop.UseStatusCode = useStatusCode;
                var statusCode = token["StatusCode"].ToString();
                prop.StatusCode = new StatusCode(Convert.ToUInt32(statusCode));
            }
            else
            {
                prop.UseStatusCode = false;
                if (uint.TryParse(token["Quality"]?.ToString(), out uint quality))
                {
                    prop.SetQuality(quality);
                }
                else
                {
                    prop.SetQuality((uint)Opc.Da.qualityBits.good);
                }
            }

            // SourceTimestamp and ServerTimestamp must be present and convertible, since the
            // explicit JToken casts throw otherwise.
            int ServerTimecompare = DateTime.Compare((DateTime)token["SourceTimestamp"], Properties.SourceTimestamp);
            if (!prop.UseStatusCode && prop.GetQuality() == (uint)Opc.Da.qualityBits.badLastKnownValue && ServerTimecompare < 0)
                return false; // Server time may have updated... we want the latest from device by urgency of alarm

            //Changed from getting the value directly through RestApi to getting it as rows, value then came as string
            //First time after server appplication start Value change may not have occured so it has to accpet the value.
            if (ServerTimecompare == 0)
            {
                if (prop.DataType == null || prop.DataType.Name.Contains("Unknown"))
                {
                    return false;
                }
            }

            //Source timestamp is not neccessarily going to give a good guide for reading inside data logix 32 bit tag structure amongst multiple tags
            //That is why time tags were introduced for creation, start, stop, end, test etc.
            //If a server provide an api that only updates source stamp every few seconds it is to be improved in its functionality to a change a Source timestap on
            //change of value if not quality. So when stale when value does not get updated it also don't change fresh Source timestamp.
            prop.SourceTimestamp = (DateTime)token["SourceTimestamp"];
            prop.ServerTimestamp = (DateTime)token["ServerTimestamp"];
            base.SetProperties(prop);
            return true;
        }

        /// <summary>
        /// Applies a row held as a dictionary. Missing keys leave the stored field unchanged, and
        /// the stale and type checks run only when SourceTimestamp is present. UseStatusCode must
        /// be a boxed bool and the timestamps boxed DateTime values, or the casts throw.
        /// </summary>
        public bool SetProperties(Dictionary<string, object> dictionary)
        {

            ItemProperties prop = Properties;
            if (dictionary.TryGetValue("Value", out object strvalue))
            {
                prop.Value = strvalue;
            }

            if (prop.DataType == null || prop.DataType.Name.Contains("Unknown"))
            {
                if (dictionary.TryGetValue("Datatype", out object datatype))
                {
                    if (datatype.ToString() != "UnknownType")
                    {
                        prop.DataType = Type.GetType(!datatype.ToString().StartsWith("System.") ? $"System.{datatype.ToString()}" : datatype.ToString());
                    }

                }
            }

            if (dictionary.TryGetValue("UseStatusCode", out object useStatusCode))
            {
                prop.UseStatusCode = (bool)useStatusCode;
                if (dictionary.TryGetValue("StatusCode", out object statusCode))
                    prop.StatusCode = new StatusCode(Convert.ToUInt32(statusCode));
            }
            else
            {
                prop.UseStatusCode = false;
                // A Quality entry that is not an unsigned integer counts as good; with no Quality
                // entry the stored quality is kept.
                if (dictionary.TryGetValue("Quality", out object quality))
                {
                    if (uint.TryParse(quality.ToString(), out uint strquality))
                    {
                        prop.SetQuality(strquality);
                    }
                    else
                    {
                        prop.SetQuality((uint)Opc.Da.qualityBits.good);
                    }
                }
            }

            if (dictionary.TryGetValue("SourceTimestamp", out object sourceTimestamp))
            {
                int ServerTimecompare = DateTime.Compare((DateTime)sourceTimestamp, Properties.SourceTimestamp);
                if (!prop.UseStatusCode && prop.GetQuality() == (uint)Opc.Da.qualityBits.badLastKnownValue && ServerTimecompare < 0)
                    return false; // Server time may have updated... we want the latest from device by urgency of alarm

                //Changed from getting the value directly through RestApi to getting it as rows, value then came as string
                //First time after server appplication start Value change may not have occured so it has to accpet the value.
                if (ServerTimecompare == 0)
                {
                    if (prop.DataType == null || prop.DataType.Name.Contains("Unknown"))
                    {
                        return false;
                    }
                }

                //Source timestamp is not neccessarily going to give a good guide for reading inside data logix 32 bit tag structure amongst multiple tags
                //That is why time tags were introduced for creation, start, stop, end, test etc.
                //If a server provide an api that only updates source stamp every few seconds it is to be improved in its functionality to a change a Source timestap on
                //change of value if not quality. So when stale when value does not get updated it also don't change fresh Source timestamp.
                prop.SourceTimestamp = (DateTime)sourceTimestamp;
            }

            if (dictionary.TryGetValue("ServerTimestamp", out object serverTimestamp))
            {
                prop.ServerTimestamp = (DateTime)serverTimestamp;

            }
            base.SetProperties(prop);
            return true;
        }


        /// <summary>
        /// Builds ids such as "PC1-&gt;Tag" that GetItemSourceName and GetSourceItemLocation split
        /// on "-&gt;".
        /// </summary>
        public static string RemoteItemID(string computer, string id)
        {
            return $"{computer}->{id}";
        }

        /// <summary>
        /// Drops the first and last segments, so "PC1-&gt;Area-&gt;Line-&gt;Tag" gives
        /// "Area-&gt;Line". An id with one or two segments gives an empty string.
        /// </summary>
        public static string GetSourceItemLocation(string item_id)
        {
            var strings = item_id.Split(new string[] { "->" }, StringSplitOptions.None);
            strings = strings.Skip(1).ToArray();
            strings = strings.Take(strings.Count() - 1).ToArray();
            return string.Join("->", strings);
        }

        /// <summary>
        /// Last segment of the id; an id without "-&gt;" is returned whole.
        /// </summary>
        public static string GetItemSourceName(string item_id)
        {
            return item_id.Split(new string[] { "->" }, StringSplitOptions.None).LastOrDefault();
        }

        /// <summary>
        /// Builds properties from the JSON text held under "Properties"; when that entry is missing
        /// or does not convert, default properties are returned.
        /// </summary>
        public static ItemProperties CreateItemPropertiesFromDictionary(Dictionary<string, object> dictionary)
        {
            ItemProperties properties = new ItemProperties();
            if (dictionary.TryGetValue("Properties", out object item1))
            {
                if (item1.ToString().JsonTryParseTo(out Dictionary<string, object> valueset))
                {
                    // An empty or missing Description falls back to UserFriendlyName from the
                    // outer dictionary.
                    if (valueset.TryGetValue("Description", out object description) && !string.IsNullOrEmpty(description.ToString()))
                    {
                        properties.Description = description.ToString();
                    }
                    else if (dictionary.TryGetValue("UserFriendlyName", out object userfriendlyname))
                    {
                        properties.Description = userfriendlyname.ToString();
                    }

                    if (valueset.TryGetValue("Writeable", out object writeable))
                    {
                        if (bool.TryParse(writeable.ToString(), out bool iswriteable))
                        {
                            properties.Writeable = iswriteable;
                        }
                    }

                    if (valueset.TryGetValue("Value", out object value))
                    {
                        properties.Value = value;
                    }

                    if (valueset.TryGetValue("Quality", out object quality))
                    {
                        properties.SetQuality((uint)Opc.Da.qualityBits.bad);
                    }

                    if (valueset.TryGetValue("SourceTimestamp", out object sourceTimestamp))
                    {
                        // An unparsable timestamp is replaced by the local current time instead of
                        // being left at its default.
                        if (DateTime.TryParse(sourceTimestamp.ToString(), out DateTime date))
                        {
                            properties.SourceTimestamp = date;
                        }
                        else
                        {
                            properties.SourceTimestamp = DateTime.Now;
                        }
                    }

                    if (valueset.TryGetValue("ServerTimestamp", out object serverTimestamp))
                    {
                        if (DateTime.TryParse(serverTimestamp.ToString(), out DateTime date))
                        {
                            properties.ServerTimestamp = date;
                        }
                        else
                        {
                            properties.ServerTimestamp = DateTime.Now;
                        }
                    }

                    if (valueset.TryGetValue("DataType", out object datatype))
                    {
                        if (datatype.ToString() != "UnknownType")
                        {
                            properties.DataType = Type.GetType(datatype.ToString().StartsWith("System.") ? datatype.ToString() : $"System.{datatype.ToString()}");
                        }
                    }
                }
            }
            return properties;
        }

    }
}
