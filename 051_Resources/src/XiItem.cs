/*
 * An EItem whose data comes from an Xi server. The constructor and UpdateItemValues take the name,
 * writability, data type and browse path from the server's ObjectAttributes.
 * SetProperties(XiDataObject) applies each update from the server: quality, value, timestamp and
 * write result. Reads go through Server.ReadItems, and Delete removes the item from its
 * XiSubscription. CheckException turns exceptions into ResourceInfo messages or hands them to the
 * base class.
 */
using Debugging;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xi.Client.Base;
using Xi.Contracts.Data;
using static Resources.EItem;
using Xi.Common.Support;

namespace Resources
{
    [Serializable()]
    public class XiItem : EItem
    {
        /// <summary>
        /// Not serialized; it stays null until an update has been applied, and Delete does nothing
        /// while it is null.
        /// </summary>
        [NonSerialized()]
        private XiDataObject dataobject;
        public XiDataObject DataObject { get { return dataobject; } internal set { dataobject = value; } }

        public XiItem(Resource parent, ObjectAttributes element):base(parent, null)
        {
            if (element != null)
            {
                UserFriendlyName = element.Name;
                Alias = UserFriendlyName;
                Properties.Writeable = element.IsWritable;
                // Type.GetType needs a name it can resolve, such as "System.Int32"; an unknown
                // name gives null, so DataType can be null even when DataTypeId is set.
                Properties.DataType = (element.DataTypeId == null) ? null : Type.GetType(element.DataTypeId.LocalId);
                BrowsePath = element.InstanceId.LocalId;
                if (parent != null)
                    DirectoryPath.AddRange(parent.DirectoryPath);
                DirectoryPath.Add(new BrowseObject(this.GetType(), UserFriendlyName));
                // Any failure while setting the server's scan rate is ignored, so building the
                // item never fails on this step.
                try
                {
                    if (element.FastestScanRate.HasValue)
                        Server.ScanRate = (int) element.FastestScanRate.Value;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sends a one-item list to the server read and returns this item's Properties afterwards;
        /// exceptions from the read are not caught here.
        /// </summary>
        public override ItemProperties Read()
        {
            Server.ReadItems(new List<EItem>() {this});
            return Properties;
        }

        /// <summary>
        /// On success, ResultID is zeroed, the item is marked Disconnected and detached from its
        /// subscription, and then base.Delete runs. On an exception, the error is recorded, Active
        /// is cleared, and the method returns without calling base.Delete.
        /// </summary>
        public override void Delete()
        {
            if (dataobject == null)
                return;
            try
            {
                (Subscription as XiSubscription).RemoveItems(new List<EItem>() {this});
                Properties.ResultID = 0;
            }
            catch (Exception e)
            {
                CheckException(e, false);
                Active = false;
                return;
            }
            if(Properties.ResultID == 0)
            {
                State = ItemState.Disconnected;
                Subscription = null;
            }
            else
            {
                CheckException(new Opc.ResultIDException(new Opc.ResultID((Int64)Properties.ResultID)),false);
            }
            base.Delete();
        }

        public override void SetProperties(ItemProperties props)
        {
            base.SetProperties(props);
        }

        /// <summary>
        /// Only the HRESULT tested here leads to a type-mismatch message that is queued on
        /// ResourceInfo, optionally sent, and logged; for any other exception the base class's
        /// description is returned and the ResourceInfo built here is dropped.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            ResourceInfo resourceinfo = new ResourceInfo(Server.UserFriendlyName, Server.Computer.UserFriendlyName);
            resourceinfo.Source = GetType().Name;
            resourceinfo.MessageLevel = Resources.ResourceInfo.Level.Error;
            resourceinfo.ErrorCode = (uint) Marshal.GetHRForException(e);
            if (Marshal.GetHRForException(e) == -2146233033/*0x80131537*/)
                resourceinfo.Description = "Item (" + UserFriendlyName + ") type is a mismatch, please make sure the type is correct.";
            else if (e is Opc.ResultIDException)
            {
                resourceinfo.Description = base.CheckException(e, false);
                return resourceinfo.Description;
            }
            else
            {
                resourceinfo.Description = base.CheckException(e, false);
                return resourceinfo.Description;
            }

            this.ResourceInfo.EnqueueIfUnique(resourceinfo);
            if (bSendMessage) SendMessage();

            LogTrace.WriteError("XiItem.cs CheckException method defines this error as: " + Environment.NewLine + resourceinfo.Description);

            return resourceinfo.Description;
        }

        /// <summary>
        /// Quality is set first, whatever the result code says. A non-zero write result goes into
        /// ResultID and is reset on the data object, so it is reported once, while the value and
        /// timestamp keep their previous contents. Example: a failed write sets ResultID, and the
        /// next update with code 0 sets it back to 0 and copies the new value.
        /// </summary>
        internal void SetProperties(XiDataObject props)
        {
            var wrk = Properties;
            try
            {
                // no matter what the resultcode or value say, set the quality
                wrk.SetQuality((uint)new XiStatusCodeDecoder(props.DataValue.StatusCode).OpcDaQuality);

                if (props.ResultCodeWrite != 0)
                {
                    wrk.ResultID = (Int32) props.ResultCodeWrite;
                    props.ResultCodeWrite = 0;
                }
                else
                {
                    wrk.ResultID = 0;
                    wrk.Value = props.DataValue.Value;
                    wrk.SourceTimestamp = props.DataValue.TimeStamp;
                }

                // A data object with no DataTypeId throws here; the catch passes the error to
                // CheckException, so the data object is not stored and base.SetProperties is
                // skipped.
                if (((XiDataObjectBase)props).DataTypeId == null)
                    throw new ExpertException(ServerErrorCode.NonCompliantXi);

                this.dataobject = props;
                base.SetProperties(wrk);
            }
            catch (Exception e)
            {
                CheckException(e, false);
            }
        }

        /// <summary>
        /// A true result is cached in Properties.Validated and never checked again; a false result
        /// is stored too and checked again on the next call.
        /// </summary>
        public bool Validate()
        {
            if (!Properties.Validated)
                return Properties.Validated = new InstanceId(null, null, BrowsePath).IsValid();
            return true;
        }

       public InstanceId GetInstanceID()
        {
            return new InstanceId(null, null, BrowsePath);
        }

        /// <summary>
        /// The same server read as Read, but failures are logged and returned as false instead of
        /// thrown.
        /// </summary>
        public bool GetProperties()
        {
            try
            {
                Server.ReadItems(new List<EItem>() {this});
            }
            catch (Exception e)
            {
                LogTrace.WriteError(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refreshes the same fields as the constructor from new attributes; DirectoryPath and the
        /// server scan rate are left as they were.
        /// </summary>
        internal void UpdateItemValues(ObjectAttributes oaitem)
        {
            UserFriendlyName = oaitem.Name;
            Alias = oaitem.Name;
            Properties.Writeable = oaitem.IsWritable;
            Properties.DataType = (oaitem.DataTypeId == null)? null : Type.GetType(oaitem.DataTypeId.LocalId);
            BrowsePath = oaitem.InstanceId.LocalId;
        }
    }
}
