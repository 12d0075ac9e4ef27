/*
 * Represents one OPC Data Access item as a resource. It is built from a server browse element, can
 * read its current value from the server, can remove itself from its subscription, and saves and
 * restores itself as an XML Item element. Values, qualities, types and access rights from the
 * server pass through the SetProperties overloads. These turn browse property arrays, read results
 * and property collections into an ItemProperties object, and all of them finish in the
 * ItemProperties override before reaching the base class. Errors from reads and deletes go through
 * CheckException, which turns HRESULTs or OPC result codes into readable descriptions and a stored
 * result code.
 */
using Opc;
using Opc.Da;
using Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Resources
{
    /// <summary>
    /// Serialized as an Item element; the IXmlSerializable members below write and read its
    /// attributes in place of the default field-by-field serializer.
    /// </summary>
    [XmlRoot(ElementName = "Item")]
    [Serializable()]
    public class OpcXmlItem : EItem, IXmlSerializable
    {
        /// <summary>
        /// Numeric property IDs matched against ItemProperty.ID.Code in the two property-decoding
        /// overloads; IDs not listed here fall to the custom-property branch.
        /// </summary>
        private static class PropertyIDs
        {
            public const int Datatype = 1;
            public const int Value = 2;
            public const int Quality = 3;
            public const int Timestamp = 4;
            public const int AccessRights = 5;
            public const int ScanRate = 6;
            public const int Description = 101;
            public const int DDE_ITEM = 5003;
        }

        /// <summary>
        /// Parameterless constructor for XML deserialization; ReadXml fills in the name, item ID
        /// and properties afterwards, and no parent or directory path is set.
        /// </summary>
        internal OpcXmlItem() : base(null, null) { }
        /// <summary>
        /// Builds an item from a browse result: the display name and item ID come from the element,
        /// the directory path is the parent's path plus one entry for this item, and any properties
        /// the browse returned are applied. A null element leaves an empty item under the parent.
        /// </summary>
        public OpcXmlItem(Resource parent, BrowseElement element)
            : base(parent, null)
        {
            if (element != null)
            {
                this.UserFriendlyName = element.Name;
                this.BrowsePath = element.ItemName;

                // Parent entries come first so DirectoryPath runs from the root to this item;
                // FindSeparator relies on the OPCBranch entries inherited here, so the path must
                // be built before the separator is looked up.
                if (parent != null)
                    this.DirectoryPath.AddRange(parent.DirectoryPath);
                this.DirectoryPath.Add(new BrowseObject(this.GetType(), element.Name));

                // Separator detection only happens when the item has a server to store it on.
                if (this.Server != null)
                {

                    // The separator is written to the server as well as the item, so it is shared
                    // by every item of that server and the most recently built item sets it; it is
                    // left unchanged when none can be found.
                    string separator = FindSeparator(this.BrowsePath);

                    if (separator != null)
                    {
                        this.Server.DirectoryPathSeparator = separator;
                        this.DirectoryPathSeparator = this.Server.DirectoryPathSeparator;
                    }
                }

                if (element.Properties != null)
                    this.SetProperties(element.Properties);
            }
        }


        /// <summary>
        /// Finds the OPC item's separator characters. Used for determining
        /// directory paths when rebuilding the arborescence in Expert.
        /// </summary>
        /// <param name="browsepath">
        /// The OPC item's Browse Path/ID expression.
        /// </param>
        /// <returns>
        /// Returns the delimiter for the OPC item, e.g. ".", "/", "\" etc
        /// </returns>
        private string FindSeparator(string browsepath)
        {
            // Only the first OPCBranch entry in the path is considered, because the loop breaks
            // after one pass. Example: first branch "Area1" and item ID "Area1.Pump.Speed" strips
            // to ".Pump.Speed", giving ".". If the item ID does not start with the branch name it
            // is tested whole.
            foreach (BrowseObject b in this.DirectoryPath.Where(b => b.ResourceType == typeof(OPCBranch)))
            {
                // Failures while stripping, such as a null branch name, are ignored and the
                // unstripped ID is tested instead.
                try
                {
                    if (browsepath.StartsWith(b.Name))
                        browsepath = browsepath.Remove(0, b.Name.Length);
                }
                catch (Exception){}
                break;
            }
            // Returns null when nothing is left or the remainder equals the display name, e.g. a
            // root item whose ID is just its name, because no separator is visible there;
            // otherwise the first remaining character is the separator.
            return (browsepath == this.UserFriendlyName || browsepath.Length == 0) ? null : char.ToString(browsepath[0]);
        }
        /// <summary>
        /// Forwards to the base handler unchanged.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs edata) { base.OnPropertyChanged(sender, edata); }
        /// <summary>
        /// Converts an exception from a server call into a ResourceInfo message and a stored result
        /// code. Known codes get a fixed description that is queued on the item, optionally sent
        /// and logged; all other codes get the base description plus the server's own error text
        /// and are returned without being queued or sent.
        /// </summary>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            // The message is tagged with the server and computer display names and this class's
            // name, at Error level.
            ResourceInfo resInfo = new ResourceInfo(this.Server.UserFriendlyName, this.Server.Computer.UserFriendlyName);
            resInfo.Source = this.GetType().Name;
            resInfo.MessageLevel = Resources.ResourceInfo.Level.Error;

            // An OPC ResultIDException carries its own code; any other exception is mapped to its
            // HRESULT. The cast to UInt32 lets negative HRESULTs match the hex case labels, e.g.
            // -2147467259 becomes 0x80004005.
            if (e is Opc.ResultIDException)
                resInfo.ErrorCode = (UInt32)(e as ResultIDException).Result.Code;
            else
                resInfo.ErrorCode = (UInt32)Marshal.GetHRForException(e);

            // Stored back as a signed int, so 0x80004005 reads as -2147467259 in
            // Properties.ResultID; Delete presets the same signed form.
            this.Properties.ResultID = (int)resInfo.ErrorCode;

            // Cases that leave handled true are queued and logged at the end; setting it false
            // sends the error down the generic path below.
            bool handled = true;

            switch (resInfo.ErrorCode)
            {
                case 0x80020005: // DISP_E_TYPEMISMATCH
                    resInfo.Description = "Item (" + this.UserFriendlyName + ") type is a mismatch, please make sure the type is correct.";
                    break;
                case 0xC0040006: // OPC_E_BADRIGHTS
                    // The += cases append to whatever Description the new ResourceInfo starts
                    // with, while the = cases replace it.
                    resInfo.Description += "OPC Expert tried to read/write to the item called \"" + this.UserFriendlyName + "\", but failed.";
                    resInfo.Description += Environment.NewLine + "Cause: This is likely because the <" + Environment.UserName + "> user account does not have sufficient read/write permissions on the " + this.Server.UserFriendlyName + " OPC server on " + this.Server.Computer.UserFriendlyName + ".";
                    resInfo.Description += Environment.NewLine + "Suggested action: Ensure the <" + Environment.UserName + "> user account has read/write permissions on the " + this.Server.UserFriendlyName + " OPC server.";
                    break;
                case 0xC0040004: // OPC_E_BADTYPE
                    resInfo.Description = "Write operation failed for " + this.UserFriendlyName + ". The server cannot convert the data between the requested data type and the canonical data type";
                    break;
                case 0x80004005: // E_FAIL
                    resInfo.Description = "The operation failed.  ";

                    // For E_FAIL the OPC exception message is appended when there is one; other
                    // exceptions get Environment.StackTrace, the current call stack, not the
                    // exception's own trace.
                    if (e is Opc.ResultIDException)
                        resInfo.Description += "Message from error: " + Environment.NewLine + (e as Opc.ResultIDException)?.Message;
                    else
                        resInfo.Description += Environment.StackTrace.ToString();
                    break;
                case 0x80004003: // E_POINTER
                    resInfo.Description = "The operation failed. Cause unknown. " + Environment.StackTrace.ToString();
                    break;
                case 0xC0040007: // OPC_E_UNKNOWNITEMID
                    resInfo.Description += "Problem: OPC Expert is unable to use the item called \"" + this.UserFriendlyName + "\".";
                    resInfo.Description += Environment.NewLine;
                    resInfo.Description += Environment.NewLine + "Probable cause:";
                    resInfo.Description += Environment.NewLine + "\t- This is not a real item and used only as a hint or note to the user";
                    resInfo.Description += Environment.NewLine + "\t- Item is not valid because the OPC server did not format it properly";
                    resInfo.Description += Environment.NewLine + "\t- Item is no longer available in the OPC server (may have been deleted)";
                    resInfo.Description += Environment.NewLine;
                    resInfo.Description += Environment.NewLine + "Suggested actions:";
                    resInfo.Description += Environment.NewLine + "\t- Refresh OPC Expert's view of the OPC server";
                    resInfo.Description += Environment.NewLine + "\t- If you are connected to the OPC server via OPC tunneling software";
                    resInfo.Description += Environment.NewLine + "\t\t- Consider a direct OPC connection without the tunnel";
                    resInfo.Description += Environment.NewLine + "\t\t- The OPC tunnel does not support the specific item type of <ITEM-TYPE>";
                    resInfo.Description += Environment.NewLine + "\t\t- The OPC tunnel may not support this specific item type";
                    break;
                case 0x8002000A: // DISP_E_OVERFLOW
                    resInfo.Description = "The value is out of range.";
                    break;
                case 0x80040200: // CONNECT_E_NOCONNECTION
                    resInfo.Description = "The source server may not be connected.";
                    break;
                // This code gets a tailored licensing message only for one server ProgID, compared
                // case-insensitively by lowering both sides; for every other server it takes the
                // generic path.
                case 0xE0000001:
                    if (this.Server.ProgID.ToLower() == "MCS.OPCServer.3".ToLower())
                    {
                        resInfo.Description = string.Format("Problem: OPC Expert could not subscribe to items in the Metso Automation maxDNA OPC Server.");
                        resInfo.Description += string.Format(Environment.NewLine);
                        resInfo.Description += string.Format("Cause: The most likely cause for this problem is your copy of maxDNA does");
                        resInfo.Description += string.Format("not have the proper license key from Metso Automation.  Note: The OPC server is installed properly.");
                        resInfo.Description += string.Format(Environment.NewLine);
                        resInfo.Description += string.Format("Suggested Action: Contact your Metso Automation representative to receive your \"Unlimited Items\" license key.");
                    }
                    else
                        handled = false;
                    break;
                default: // ie unknown error
                    handled = false;
                    break;
            }

            // Generic path: the description is built and returned directly, so bSendMessage has no
            // effect here and nothing is added to the item's ResourceInfo.
            if (!handled)
            {
                string description = null;
                // Only OPC result exceptions can be looked up on the server, using its locale; any
                // failure here, including a Pointer that is not an Opc.Da.Server, leaves
                // description null so only the base text is returned.
                try
                {
                    if (e is Opc.ResultIDException)
                        description = (this.Server.Pointer as Opc.Da.Server).GetErrorText((this.Server.Pointer as Opc.Da.Server).Locale, (e as Opc.ResultIDException).Result);
                }
                catch (Exception) { }


                resInfo.Description = base.CheckException(e, false);


                // The server's text is appended on its own line after the base description.
                if (description != null)
                    resInfo.Description += Environment.NewLine + "OPC Server replied with: " + description;

                return resInfo.Description;
            }

            // Only handled errors reach the item's ResourceInfo queue and the optional SendMessage
            // call.
            this.ResourceInfo.EnqueueIfUnique(resInfo);
            if (bSendMessage == true)
                SendMessage();

            Debugging.LogTrace.WriteError("OPCXmlItem.cs CheckException method defines this error as: " + Environment.NewLine + resInfo.Description);
            return resInfo.Description.ToString();
        }

      

        /// <summary>
        /// Reads the item's current value synchronously from the server and applies it through
        /// SetProperties(ItemValueResult). Exceptions and per-item failures are reported through
        /// CheckException without sending a message; when the server returns nothing, the existing
        /// Properties are returned unchanged.
        /// </summary>
        public override ItemProperties Read()
        {
            // A one-element request built from the stored Handle; ClientHandle ties the result
            // back to this item, and ItemName is set to BrowsePath so the server looks up the
            // stored item ID.
            Item[] items1 = new Item[1];
            items1[0] = new Item((Opc.Da.Item)this.Handle);
            items1[0].ClientHandle = this;
            items1[0].ItemName = this.BrowsePath;

            ItemValueResult[] results = null;

            try
            {
                Debugging.LogTrace.WriteInfo("24070899 " + "Reading");
                results = ((Opc.Da.Server)this.Server.Pointer).Read(items1);
            }
            catch (Exception e)
            {
                this.CheckException(e, false);
            }

            // A thrown exception leaves results null, so this also covers a failed call.
            if (results == null || results.Length == 0)
                return this.Properties;

            // A failed result is still applied below, so its quality and result code reach
            // Properties as well as being reported.
            foreach (ItemValueResult r in results)
                if (r.ResultID != ResultID.S_OK)
                    this.CheckException(new ResultIDException(r.ResultID), false);

            // Only the first result is applied, matching the single item requested.
            SetProperties(results[0]);

            return this.Properties;
        }

        /// <summary>
        /// Removes the item from its subscription. ResultID is preset to E_FAIL so every early exit
        /// leaves a failure code; on success it becomes 0 and the item is marked inactive,
        /// disconnected and detached from the subscription.
        /// </summary>
        public override void Delete()
        {
            bool r = false;

            this.Properties.ResultID = unchecked((int)0x80004005); // E_FAIL

            // Without a Handle or a Subscription nothing is removed and base.Delete is not called.
            if (this.Handle == null)
                return;

            if (this.Subscription == null)
                return;

            try
            {
                r = this.Subscription.RemoveItems(new List<EItem> {this});
            }
            catch (Exception e)
            {
                // On an exception the item is deactivated but keeps its Subscription and State,
                // and the method returns before base.Delete.
                this.CheckException(e, false);
                Debugging.LogTrace.WriteInfo("item " + this.UserFriendlyName + " is false 4");
                this.Active = false;
                return;
            }

            // RemoveItems takes a list, so this item is wrapped in a one-element list and its
            // boolean result decides success.
            if (r)
            {
                this.Properties.ResultID = 0; // S_OK
                Debugging.LogTrace.WriteInfo("item " + this.UserFriendlyName + " is false 3");
                this.Active = false;
                this.State = EItem.ItemState.Disconnected;
                this.Subscription = null;
            }
            else
                this.CheckException(new Opc.ResultIDException(new ResultID(this.Properties.ResultID)), false);
            // Reached after success and after a false result from RemoveItems; a false result is
            // reported with the ResultID then in Properties, which is the preset E_FAIL unless the
            // removal changed it.
            base.Delete();
        }
        /// <summary>
        /// Last step of every SetProperties overload in this class before the base class stores the
        /// values. With good quality and a non-null value, the data type is taken from the value's
        /// runtime type, e.g. a boxed Single makes DataType System.Single.
        /// </summary>
        public override void SetProperties(ItemProperties props)
        {
            if (props.Value != null && new Quality((short)props.GetQuality()) == Quality.Good)
                props.DataType = props.Value.GetType();

            // For servers with this one AppID, a quality of 0 or 8 is rewritten to 192 before
            // storing; other servers keep the quality as read.
            if (this.Server.AppID == OPCServer.GEWindEnergy)
                if (props.GetQuality() == 0 || props.GetQuality() == 8)
                    props.SetQuality(192);

            base.SetProperties(props);
        }

        /// <summary>
        /// Refreshes this item from a newer browse result: the name always, the item ID only when
        /// Options.OPCBrowse20 is false, and the properties only when the element carries some.
        /// </summary>
        internal void UpdateItemValues(BrowseElement element)
        {
            Debugging.LogTrace.WriteMethodLog(true, "UpdateItemValues(Opc.Da.BrowseElement element)");
            this.UserFriendlyName = element.Name;

            if (this.Server.Options.OPCBrowse20 == false)
                this.BrowsePath = element.ItemName;

            // The element's properties are copied into a collection so the ItemPropertyCollection
            // overload decodes them; an empty or missing list is only logged and the current
            // properties stay as they are.
            Opc.Da.ItemPropertyCollection newProps = new Opc.Da.ItemPropertyCollection();
            

            if (element?.Properties?.Count() > 0)
            {
                element.Properties?.ToList().ForEach(p => newProps.Add(p));
                SetProperties(newProps);
            }
            else
                Debugging.LogTrace.WriteInfo("18101501 - The properties coming through UpdateItemValues were empty. For Item: " + this.UserFriendlyName);
            Debugging.LogTrace.WriteMethodLog(false, "UpdateItemValues(Opc.Da.BrowseElement element)");
        }

        /// <summary>
        /// Converts a read result into a copy of the current Properties and applies it. The data
        /// type is inferred from the value only while the current one is UnknownType, NoReply or
        /// null and the value's text is not empty, so this method leaves a known type alone; the
        /// ItemProperties override may still reset it from a good-quality value.
        /// </summary>
        public void SetProperties(ItemValueResult properties)
        {
            ItemProperties prop = new ItemProperties(this.Properties);
            if ((prop.DataType == typeof(EItem.UnknownType) || prop.DataType == typeof(EItem.NoReply) || prop.DataType == null) && properties.Value != null && properties.Value.ToString() != "")
            {
                Debugging.LogTrace.WriteInfo("18101204 - Setting the datatype through the SetProperties for " + this.UserFriendlyName);
                prop.DataType = properties.Value.GetType();
            }

            // Quality, result code, source timestamp and value always overwrite the copy, even for
            // failed results; SetValue turns non-zero-based arrays into ordinary ones.
            prop.SetQuality((uint)properties.Quality.QualityBits);
            prop.ResultID = properties.ResultID.Code;
            prop.SourceTimestamp = properties.Timestamp;
            prop.Value = SetValue(properties.Value);

            // Any result code other than -1 is logged as an error together with the item ID and
            // name.
            if (prop.ResultID != -1)
            {
                Debugging.LogTrace.WriteError("24100420 - Item result ID: " + prop.ResultID.ToString() + " - " + this.BrowsePath + " - " + this.UserFriendlyName);
            }
            // Resolves to the ItemProperties override, which applies the quality rules and hands
            // the copy to the base class.
            this.SetProperties(prop);
        }

        /// <summary>
        /// Normalizes a read value. Non-array values and ordinary zero-based arrays pass through
        /// unchanged; arrays whose type name contains '*', which .NET uses for one-dimensional
        /// arrays with a non-zero lower bound such as System.Int32[*], are copied into ordinary
        /// zero-based arrays of the same element type.
        /// </summary>
        private object SetValue(object oValue)
        {
            // Starts as a plain object; when the element type is not listed, no case replaces it,
            // so this placeholder is what gets returned.
            object tryParse = new object();

            // A null value is logged and returned as null, which leaves Properties.Value null.
            if (oValue == null) // when an item is not populated (this is a no-no)
            {
                Debugging.LogTrace.WriteError("The value for item " + this.BrowsePath + " is NULL.");

                return null;
            }

            // Example: an array with bounds 1..3 yields a three-element array where source index 1
            // lands at 0 and index 3 at 2; each case repeats this with its own element type and
            // cast.
            if (oValue.GetType().IsArray && oValue.GetType().ToString().Contains('*'))
                switch (oValue.GetType().GetElementType().ToString())
                {
                    case "System.Boolean":
                        Array aB = oValue as Array;
                        // Each case checks the rank and throws ArgumentException for anything but
                        // one dimension; Read applies results outside its try block, so such an
                        // exception reaches Read's caller.
                        if (aB.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        bool[] boolBuffer = new bool[aB.GetLength(0)];
                        for (int iB = aB.GetLowerBound(0); iB <= aB.GetUpperBound(0); iB++)
                        { boolBuffer[iB - aB.GetLowerBound(0)] = (bool)aB.GetValue(iB); }
                        tryParse = boolBuffer;
                        break;
                    case "System.Byte":
                        Array aBy = oValue as Array;
                        if (aBy.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        byte[] byteBuffer = new byte[aBy.GetLength(0)];
                        for (int iBy = aBy.GetLowerBound(0); iBy <= aBy.GetUpperBound(0); iBy++)
                        { byteBuffer[iBy - aBy.GetLowerBound(0)] = (byte)aBy.GetValue(iBy); }
                        tryParse = byteBuffer;
                        break;
                    case "System.SByte":
                        Array aSB = oValue as Array;
                        if (aSB.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        sbyte[] sbyteBuffer = new sbyte[aSB.GetLength(0)];
                        for (int iSB = aSB.GetLowerBound(0); iSB <= aSB.GetUpperBound(0); iSB++)
                        { sbyteBuffer[iSB - aSB.GetLowerBound(0)] = (sbyte)aSB.GetValue(iSB); }
                        tryParse = sbyteBuffer;
                        break;
                    case "System.Char":
                        Array aC = oValue as Array;
                        if (aC.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        char[] charBuffer = new char[aC.GetLength(0)];
                        for (int iC = aC.GetLowerBound(0); iC <= aC.GetUpperBound(0); iC++)
                        { charBuffer[iC - aC.GetLowerBound(0)] = (char)aC.GetValue(iC); }
                        tryParse = charBuffer;
                        break;
                    case "System.Decimal":
                        Array aD = oValue as Array;
                        if (aD.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        decimal[] decimalBuffer = new decimal[aD.GetLength(0)];
                        for (int iD = aD.GetLowerBound(0); iD <= aD.GetUpperBound(0); iD++)
                        { decimalBuffer[iD - aD.GetLowerBound(0)] = (decimal)aD.GetValue(iD); }
                        tryParse = decimalBuffer;
                        break;
                    case "System.Double":
                        Array aDo = oValue as Array;
                        if (aDo.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        double[] doubleBuffer = new double[aDo.GetLength(0)];
                        for (int iDo = aDo.GetLowerBound(0); iDo <= aDo.GetUpperBound(0); iDo++)
                        { doubleBuffer[iDo - aDo.GetLowerBound(0)] = (double)aDo.GetValue(iDo); }
                        tryParse = doubleBuffer;
                        break;
                    case "System.Single":
                        Array aS = oValue as Array;
                        if (aS.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        float[] singleBuffer = new float[aS.GetLength(0)];
                        for (int iS = aS.GetLowerBound(0); iS <= aS.GetUpperBound(0); iS++)
                        { singleBuffer[iS - aS.GetLowerBound(0)] = (float)aS.GetValue(iS); }
                        tryParse = singleBuffer;
                        break;
                    case "System.Int32":
                        Array aI = oValue as Array;
                        if (aI.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        int[] intBuffer = new int[aI.GetLength(0)];
                        for (int iI = aI.GetLowerBound(0); iI <= aI.GetUpperBound(0); iI++)
                        { intBuffer[iI - aI.GetLowerBound(0)] = (int)aI.GetValue(iI); }
                        tryParse = intBuffer;
                        break;
                    case "System.UInt32":
                        Array aUI = oValue as Array;
                        if (aUI.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        uint[] uintBuffer = new uint[aUI.GetLength(0)];
                        for (int iUI = aUI.GetLowerBound(0); iUI <= aUI.GetUpperBound(0); iUI++)
                        { uintBuffer[iUI - aUI.GetLowerBound(0)] = (uint)aUI.GetValue(iUI); }
                        tryParse = uintBuffer;
                        break;
                    case "System.Int64":
                        Array aL = oValue as Array;
                        if (aL.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        long[] longBuffer = new long[aL.GetLength(0)];
                        for (int iL = aL.GetLowerBound(0); iL <= aL.GetUpperBound(0); iL++)
                        { longBuffer[iL - aL.GetLowerBound(0)] = (long)aL.GetValue(iL); }
                        tryParse = longBuffer;
                        break;
                    case "System.UInt64":
                        Array aUL = oValue as Array;
                        if (aUL.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        ulong[] ulongBuffer = new ulong[aUL.GetLength(0)];
                        for (int iUL = aUL.GetLowerBound(0); iUL <= aUL.GetUpperBound(0); iUL++)
                        { ulongBuffer[iUL - aUL.GetLowerBound(0)] = (ulong)aUL.GetValue(iUL); }
                        tryParse = ulongBuffer;
                        break;
                    // Object elements are copied without a cast, so mixed element types are kept
                    // as they are.
                    case "System.Object":
                        Array aO = oValue as Array;
                        if (aO.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        object[] objectBuffer = new object[aO.GetLength(0)];
                        for (int iO = aO.GetLowerBound(0); iO <= aO.GetUpperBound(0); iO++)
                        { objectBuffer[iO - aO.GetLowerBound(0)] = aO.GetValue(iO); }
                        tryParse = objectBuffer;
                        break;
                    case "System.Int16":
                        Array aII = oValue as Array;
                        if (aII.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        Int16[] Int16Buffer = new Int16[aII.GetLength(0)];
                        for (int iII = aII.GetLowerBound(0); iII <= aII.GetUpperBound(0); iII++)
                        { Int16Buffer[iII - aII.GetLowerBound(0)] = (Int16)aII.GetValue(iII); }
                        tryParse = Int16Buffer;
                        break;
                    case "System.UInt16":
                        Array aUII = oValue as Array;
                        if (aUII.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        UInt16[] UInt16Buffer = new UInt16[aUII.GetLength(0)];
                        for (int iUII = aUII.GetLowerBound(0); iUII <= aUII.GetUpperBound(0); iUII++)
                        { UInt16Buffer[iUII - aUII.GetLowerBound(0)] = (UInt16)aUII.GetValue(iUII); }
                        tryParse = UInt16Buffer;
                        break;
                    case "System.String":
                        Array aST = oValue as Array;
                        if (aST.Rank != 1)
                            throw new ArgumentException("Only one dimensional arrays are supported.");
                        string[] stringBuffer = new string[aST.GetLength(0)];
                        for (int iST = aST.GetLowerBound(0); iST <= aST.GetUpperBound(0); iST++)
                        { stringBuffer[iST - aST.GetLowerBound(0)] = (string)aST.GetValue(iST); }
                        tryParse = stringBuffer;
                        break;
                    // Element types not listed, such as DateTime, are only logged, and the input
                    // array is not returned.
                    default:
                        string type = oValue.GetType().GetElementType().ToString();
                        Debugging.LogTrace.WriteError("17033001 - This type has not been handle for array conversion: " + type);
                        break;
                }
            else
                tryParse = oValue;

            return tryParse;
        }

        /// <summary>
        /// Decodes a property collection into the item's own Properties object, changing it in
        /// place, then applies it through the ItemProperties override. Successful properties are
        /// mapped by ID; failed ones change nothing and are only logged, and only for some IDs.
        /// </summary>
        public void SetProperties(ItemPropertyCollection props)
        {
            ItemProperties ItemProp = this.Properties;

            // The collection is enumerated through an ArrayList cast, so it must be an ArrayList
            // at runtime or the cast throws.
            foreach (ItemProperty prop in (ArrayList)props)
            {

                if (prop.ResultID.Succeeded())
                    switch (prop.ID.Code)
                    {
                        case PropertyIDs.Datatype:
                            if (prop.Value == null)
                                Debugging.LogTrace.WriteInfo("       -" + "NULL value returned (no reply from opc server)");
                            else
                            {
                                Debugging.LogTrace.WriteInfo("        -" + "Type was returned: " + prop.Value.ToString());
                                // Type.GetType returns null for a name it cannot resolve, which
                                // leaves DataType null; only a thrown exception, e.g. from a
                                // malformed name, sets UnknownType.
                                try { ItemProp.DataType = Type.GetType(prop.Value.ToString()); }
                                catch (Exception)
                                {
                                    ItemProp.DataType = typeof(EItem.UnknownType);
                                    Debugging.LogTrace.WriteInfo("        -" + "Type was returned but unable to cast to a known type: " + prop.Value.ToString());
                                }
                            }
                            break;
                        case PropertyIDs.Value:
                            // A successful Value property with no value is shown as the text N/A
                            // rather than null.
                            if (prop.Value == null)
                                ItemProp.Value = "N/A";
                            else
                                ItemProp.Value = prop.Value;
                            break;
                        case PropertyIDs.Quality:
                            // A missing quality counts as Bad.
                            if (prop.Value != null)
                                ItemProp.SetQuality((uint)((Quality)prop.Value).QualityBits);
                            else
                                ItemProp.SetQuality((uint)Quality.Bad.QualityBits); ;
                            break;
                        case PropertyIDs.Timestamp:
                            {
                                // A missing timestamp keeps the previous SourceTimestamp.
                                if (prop.Value != null)
                                {
                                    ItemProp.SourceTimestamp = (DateTime)prop.Value;
                                }
                            }
                            break;
                        case PropertyIDs.AccessRights:
                            {
                                if (prop.Value == null)
                                    ItemProp.Writeable = false;
                                else
                                {
                                    // Writeable is true only for readWritable or writable rights;
                                    // read-only or missing rights give false.
                                    ItemProp.Writeable = (((Opc.Da.accessRights)prop.Value == Opc.Da.accessRights.readWritable) || ((Opc.Da.accessRights)prop.Value == Opc.Da.accessRights.writable));
                                }

                            }
                            break;
                        // Scan rate and the DDE property are recognized but not stored.
                        case PropertyIDs.ScanRate:
                            break;
                        case PropertyIDs.Description:
                            if (prop.Value == null)
                                ItemProp.Description = "";
                            else
                                ItemProp.Description = prop.Value.ToString();
                            break;
                        case PropertyIDs.DDE_ITEM:
                            break;
                        // Any other ID is logged as a warning with its details and otherwise
                        // ignored.
                        default:
                            Debugging.LogTrace.WriteWarning("Item " + this.BrowsePath + " has a custom property.  OPC Expert will ignore this property (this is not an error condition).");
                            Debugging.LogTrace.WriteWarning("prop.ID: " + prop.ID.ToString());
                            Debugging.LogTrace.WriteWarning("prop.Description: " + prop.Description);
                            Debugging.LogTrace.WriteWarning("prop.DataType: " + prop.DataType?.ToString());
                            Debugging.LogTrace.WriteWarning("prop.Value: " + prop.Value?.ToString());
                            break;
                    }
                else
                {
                    // For failed properties only the log output differs by ID: Datatype, Value,
                    // Quality and AccessRights write error lines, while the other IDs set propName
                    // without logging it.
                    switch (prop.ID.Code)
                    {
                        case PropertyIDs.Datatype:
                            Debugging.LogTrace.WriteError("18101201 - Failed to grab the property for item: " + this.UserFriendlyName);
                            string propName = "Datatype";
                            Debugging.LogTrace.WriteError("18101204 - Property Description: " + propName);

                            Debugging.LogTrace.WriteError("18101202 - Code: " + prop.ID.Code.ToString());
                            Debugging.LogTrace.WriteError("18101203 -Value: " + prop.Value?.ToString());
                            break;
                        case PropertyIDs.Value:
                            Debugging.LogTrace.WriteError("18101201 - Failed to grab the property for item: " + this.UserFriendlyName);
                            propName = "Item Value";
                            Debugging.LogTrace.WriteError("18101204 - Property Description: " + propName);

                            Debugging.LogTrace.WriteError("18101202 - Code: " + prop.ID.Code.ToString());
                            Debugging.LogTrace.WriteError("18101203 -Value: " + prop.Value?.ToString());
                            break;
                        case PropertyIDs.Quality:
                            propName = "Item Quality";
                            Debugging.LogTrace.WriteError("18101204 - Property Description: " + propName);

                            Debugging.LogTrace.WriteError("18101202 - Code: " + prop.ID.Code.ToString());
                            Debugging.LogTrace.WriteError("18101203 -Value: " + prop.Value?.ToString());
                            break;
                        case PropertyIDs.Timestamp:
                            propName = "Item Timestamp";
                            break;
                        case PropertyIDs.AccessRights:
                            propName = "Item Access Rights";
                            Debugging.LogTrace.WriteError("18101204 - Property Description: " + propName);

                            Debugging.LogTrace.WriteError("18101202 - Code: " + prop.ID.Code.ToString());
                            Debugging.LogTrace.WriteError("18101203 -Value: " + prop.Value?.ToString());
                            break;
                        case PropertyIDs.ScanRate:
                            propName = "Server scan rate";
                            break;
                        case PropertyIDs.Description:
                            propName = "Item Description";

                            break;
                        case PropertyIDs.DDE_ITEM:
                            propName = "DDE Access Name";
                            break;

                        default:
                            propName = "Custom property";
                            break;
                    }
                }
            }

            // ItemProp refers to this.Properties, so the same object, already changed, goes
            // through the override.
            this.SetProperties(ItemProp);
        }

        /// <summary>
        /// Same decoding as the collection overload, for a plain array of properties. An empty
        /// array returns without touching Properties, and failed properties are skipped without any
        /// logging.
        /// </summary>
        private void SetProperties(ItemProperty[] properties)
        {
            if (properties.Count() == 0)
                return;
            
            ItemProperties itemProp = this.Properties;

            foreach (ItemProperty prop in properties)
            {
                if (prop.ResultID.Succeeded())
                    switch (prop.ID.Code)
                    {
                        case PropertyIDs.Datatype:
                            if (prop.Value == null)
                                Debugging.LogTrace.WriteInfo("       -" + "NULL value returned (no reply from opc server)");
                            else
                            {
                                Debugging.LogTrace.WriteInfo("        -" + "Type was returned: " + prop.Value.ToString());
                                // As in the collection overload, an unresolved name leaves
                                // DataType null and only an exception sets UnknownType.
                                try { itemProp.DataType = Type.GetType(prop.Value.ToString()); }
                                catch (Exception)
                                {
                                    itemProp.DataType = typeof(EItem.UnknownType);
                                    Debugging.LogTrace.WriteInfo("        -" + "Type was returned but unable to cast to a known type: " + prop.Value.ToString());
                                }
                            }
                            break;
                        case PropertyIDs.Value:
                            if (prop.Value == null)
                                itemProp.Value = "N/A";
                            else
                                itemProp.Value = prop.Value;
                            break;
                        case PropertyIDs.Quality:
                            if (prop.Value != null)
                                itemProp.SetQuality((uint)((Quality)prop.Value).QualityBits);
                            else
                                itemProp.SetQuality((uint)Quality.Bad.QualityBits); ;
                            break;
                        case PropertyIDs.Timestamp:
                            {
                                if (prop.Value != null)
                                {
                                    itemProp.SourceTimestamp = (DateTime)prop.Value;
                                }
                            }
                            break;
                        case PropertyIDs.AccessRights:
                            {
                                if (prop.Value == null)
                                    itemProp.Writeable = false;
                                else
                                {
                                    itemProp.Writeable = (((Opc.Da.accessRights)prop.Value == Opc.Da.accessRights.readWritable) || ((Opc.Da.accessRights)prop.Value == Opc.Da.accessRights.writable));
                                }

                            }
                            break;
                        case PropertyIDs.ScanRate:
                            break;
                        case PropertyIDs.Description:
                            if (prop.Value == null)
                                itemProp.Description = "";
                            else
                                itemProp.Description = prop.Value.ToString();
                            break;
                        case PropertyIDs.DDE_ITEM:
                            break;
                        default:
                            Debugging.LogTrace.WriteWarning("Item " + this.BrowsePath + " has a custom property.  OPC Expert will ignore this property (this is not an error condition).");
                            Debugging.LogTrace.WriteWarning("prop.ID: " + prop.ID.ToString());
                            Debugging.LogTrace.WriteWarning("prop.Description: " + prop.Description);
                            Debugging.LogTrace.WriteWarning("prop.DataType: " + prop.DataType?.ToString());
                            Debugging.LogTrace.WriteWarning("prop.Value: " + prop.Value?.ToString());
                            break;
                    }
            }
            this.SetProperties(itemProp);
        }

        /// <summary>
        /// Requests properties for this item alone through the server, which is cast to OPCServer;
        /// the boolean returned is that server call's result.
        /// </summary>
        public bool GetProperties()
        {
            Debugging.LogTrace.WriteInfo("Entering GetProperties for the " + this.UserFriendlyName + " item");
            return (this.Server as OPCServer).GetItemProperties(new List<EItem> {this}, false);
        }
        /// <summary>
        /// IXmlSerializable requires this method; returning null supplies no schema.
        /// </summary>
        public XmlSchema GetSchema() { return null; }
        /// <summary>
        /// Restores the attributes written by WriteXml. Properties is replaced with a fresh object,
        /// so any earlier value or quality is dropped, and Validated is set true. Writeable must be
        /// present because bool.Parse throws on null; UpdateRate is optional and otherwise keeps
        /// the new object's default.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string itemType = reader.GetAttribute("Type");
            this.Alias = reader.GetAttribute("Alias");
            this.UserFriendlyName = reader.GetAttribute("Name");
            this.BrowsePath = reader.GetAttribute("ID");


            this.Properties = new ItemProperties();
            // DataType holds Type.ToString() text and Type.GetType resolves it, giving null for a
            // name it cannot find.
            this.Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));
            this.Properties.Writeable = bool.Parse(reader.GetAttribute("Writeable"));
            if (!string.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
                this.Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));

            this.Properties.Validated = true;
        }
        /// <summary>
        /// Forwards to the base CSV output unchanged.
        /// </summary>
        public override string GetCSV()
        {
            return base.GetCSV(); 
        }

        /// <summary>
        /// Writes the item as attributes: class name, alias, original name, item ID, data type,
        /// writeable flag and, unless it is -1, the update rate. A null data type is written as
        /// UnknownType so ReadXml always finds a type name.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", this.GetType().Name);
            writer.WriteAttributeString("Alias", this.Alias);
            // Name stores GetOriginalName, while ReadXml loads that attribute into
            // UserFriendlyName.
            writer.WriteAttributeString("Name", this.GetOriginalName);
            writer.WriteAttributeString("ID", this.BrowsePath);
            if (this.Properties.DataType != null)
                writer.WriteAttributeString("DataType", this.Properties.DataType.ToString());
            else
                writer.WriteAttributeString("DataType", typeof(EItem.UnknownType).ToString());
            writer.WriteAttributeString("Writeable", this.Properties.Writeable.ToString());
            if (this.Properties.UpdateRate != -1)
                writer.WriteAttributeString("UpdateRate", this.Properties.UpdateRate.ToString());

        }

        /// <summary>
        /// Server-side item result for this item; Read builds its request from it, and Delete does
        /// nothing while it is null.
        /// </summary>
        internal Opc.Da.ItemResult Handle { get; set; } = null;
    }


}
