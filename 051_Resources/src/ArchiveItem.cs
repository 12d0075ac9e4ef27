/*
 * Archives values of a string-typed, writeable item as rows in a SQL Server table that belongs to
 * its parent branch, which is an EDBTable. Write builds an insert command, binds the value,
 * quality and timestamp, and runs it on the branch's connection. It then marks the item Good, or
 * Bad if anything throws. Read only hands back the cached properties. Remove asks the item's
 * DBSubscription to drop it and turns the outcome into an OPC result code.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using Opc.Da;
using OpcRcw.Da;
using static CommonInterfaces.Interfaces;

namespace Resources
{
    [Serializable()]
    public class ArchiveItem : EItem
    {
        /// <summary>
        /// Backing field for the Handle property below, which hides the base Handle with `new`, so
        /// code holding the item as an EItem reaches the base member, not this one.
        /// </summary>
        private Opc.Da.ItemResult handle;

        public new Opc.Da.ItemResult Handle
        {
            get
            {
                return handle;
            }
            // this is mandatory, since there's more then 1 resource writing to the handle, in this case the ResourceItem.Create function, and the OPCItem.
            // Which is horrible for the type checking concept.
            internal set
            {
                handle = value;
            }
        }

        private string tableName;
        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        public bool bConnected = false;

        public string sQuery = "";

        /// <summary>
        /// All setup depends on a non-null name; with null, the item keeps its base defaults.
        /// DirectoryPath becomes the parent's path plus one entry for this item, e.g. parent [A, B]
        /// and name "x" give [A, B, x].
        /// </summary>
        public ArchiveItem(Resource parent, string name) : base(parent, null)
        {
            if (name != null)
            {
                UserFriendlyName = name;
                Alias = name;
                BrowsePath = name;
                DirectoryPath.AddRange(parent.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(this.GetType(), name));
                this.Properties.DataType = "string".GetType();
                this.Properties.Writeable = true;
                Handle = null;
                CurrentState = ItemState.Disconnected;
            }
        }


        #region MISC
        /// <summary>
        /// Checks exceptions and regulates iten errors into the resourceinfo
        /// </summary>
        /// <param name="e">The exception of the parent resource</param>
        /// <returns>The errorcode as string</returns>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            ResourceInfo.MessageLevel = CommonInterfaces.Interfaces.Level.Error;
            ResourceInfo.Date = DateTime.Now;
            // Description is cleared first so that the base text appended below is the only
            // content. The base call passes false, so this method sends at most one message
            // itself.
            ResourceInfo.Description = "";
            ResourceInfo.ErrorCode = (UInt32)System.Runtime.InteropServices.Marshal.GetHRForException(e);
            ResourceInfo.Description += base.CheckException(e, false);
            if (bSendMessage) SendMessage();
            return ResourceInfo.Description;
        }
        /// <summary>
        /// Same as MemberwiseClone(), but accessible for items
        /// </summary>
        /// <returns>The shallow copy object</returns>
        public override object ShallowCopy()
        {
            return this.MemberwiseClone();
        }
        #endregion

        /// <summary>
        /// Writes the value with its quality and timestamp to the table of this item.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override ItemProperties Write(object value)
        {
            try
            {
                // The cast throws if Branch is not an EDBTable, and the catch below then sets Bad.
                // With a connection that is not open, nothing is written and the properties come
                // back untouched.
                if ((this.Branch as EDBTable).DBConnection.State == System.Data.ConnectionState.Open)
                {
                
                    this.Properties.Timestamp = DateTime.Now;

                    string query = "";
                    // The quality is read before it is overwritten further down, so the row
                    // records the quality the item had before this write.
                    Quality quality = new Quality(((short)Properties.Quality));
                    // An empty sQuery selects the built-in insert. A custom query runs as given,
                    // and the code binds no parameters for it.
                    if (this.sQuery == "")
                    {
                        // OnePerItem gives each item its own table, so it needs no Name column. A
                        // shared table tells rows apart by the Alias bound to @Name.
                        if (((EDBTable)Branch).TableChoice == EDBTable.TableChoices.OnePerItem)
                        {
                            // Targets the database named by the branch, schema dbo, e.g. branch
                            // "Plant" and table "T1" give Plant.dbo.T1.
                            query = "Insert INTO " + Branch.UserFriendlyName + ".dbo." + this.TableName + " (Value, Quality, TimeStamp) Values(@Value, @Quality, @TimeStamp); ";
                        }
                        else
                        {
                            query = "Insert INTO " + Branch.UserFriendlyName + ".dbo." + this.TableName + " (Name, Value, Quality, TimeStamp) Values(@Name, @Value, @Quality, @TimeStamp); ";
                        }
                    }
                    else
                    {
                        query = this.sQuery;
                    }
 

                    System.Data.SqlClient.SqlCommand c = new System.Data.SqlClient.SqlCommand(query,((EDBTable)Branch).DBConnection);
                    if (this.sQuery == "")
                    {
                        if (((EDBTable)Branch).TableChoice != EDBTable.TableChoices.OnePerItem)
                            c.Parameters.AddWithValue("@Name", this.Alias ?? "");
                        c.Parameters.AddWithValue("@Value", value.ToString());
                        c.Parameters.AddWithValue("@Quality", quality.ToString());
                        // The timestamp is stored as the text from DateTime.ToString, so its
                        // format follows the current culture.
                        c.Parameters.AddWithValue("@TimeStamp", Properties.Timestamp.ToString());
                    }
                    c.ExecuteNonQuery();


                    // Good is set only after ExecuteNonQuery returns without an exception.
                    this.Properties.Quality = (int)Opc.Da.Quality.Good.QualityBits;
                    this.Properties.Value = value;
                }
            }
            catch (Exception)
            {
                // Any exception, from the cast, the parameter values or the command, lands here.
                // Value keeps its old content, while Timestamp may already hold the new time.
                this.Properties.Quality = (int)Opc.Da.Quality.Bad.QualityBits;
            }
            return Properties;
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata)
        {
            base.OnPropertyChanged(sender, edata);
        }

        public override ItemProperties Read()
        {
            return Properties;
        }

        public bool Subscribe(ref int iUpdateRate)
        {
            return false;
        }

        public ItemProperties Remove()
        {
            ItemProperties props = Properties;
            // Success from the DBSubscription maps to S_OK, and failure maps to E_FAIL.
            bool bSuccess = (Subscription as DBSubscription).RemoveItems(new List<EItem>() { this });
            if (bSuccess)
                props.ResultID = Opc.ResultID.S_OK;
            else
                props.ResultID = Opc.ResultID.E_FAIL;
            return props;
        }

        public override void SetProperties(ItemProperties props)
        {
            base.SetProperties(props);
        }

        public void CreateTable()
        {
        }
    }
}
