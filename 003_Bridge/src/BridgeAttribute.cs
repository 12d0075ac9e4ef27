/*
 * Holds one tag of the Bridge device tree: a name, a browse-path ID, an AttributeItems kind, a
 * private copy of ItemProperties and, optionally, the virtual item it belongs to. Values come in
 * through SetValue, which takes three forms of input. Each form updates the value, status and
 * timestamp and flags a pending property update. UpdateItemInformation goes the other way. It
 * copies this attribute's value into the ItemInformation field picked by its kind, then repeats
 * for every child. A whole subtree can therefore fill one ItemInformation in a single call. Refs
 * is a reference count that never drops below zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlugIn;
using Resources;
using Expert_Server_Configuration;
using Opc.Ua;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    /// <summary>
    /// A Bridge attribute is a device tag.
    /// </summary>
    public class BridgeAttribute : IDeviceItem
    {
        #region Construction
        /// <summary>
        /// The attribute types.
        /// </summary>
        public enum AttributeItems
        {
            /// <summary>
            /// The kind decides which ItemInformation field UpdateItemInformation fills.
            /// InputArgument and OutputArgument mark the argument children that BMAddTrigger and
            /// BMRemoveTrigger build and later filter with GetInputArguments and
            /// GetOutputArguments.
            /// </summary>
            SourceItem, SourceComputer, SourceServer, SourceName, SourceItemID, SourceQuality, SourceAlias,
            DestinationItem, DestinationComputer, DestinationServer, DestinationName, DestinationItemID, DestinationQuality, DestinationAlias,
            BridgeStatus, BridgeState, UpdateRate, InputArgument, OutputArgument, BridgeValue, MarkForDeletion, Enabled, Paused, Trigger,
            Expression, ItemType, BufferQueueSize, ItemInformation, SynchronizeValues
        }

        /// <summary>
        /// Optional virtual item, null unless passed to the constructor. It is read only for the
        /// SourceItem and DestinationItem kinds, as a fallback for the data type and as the source
        /// of the server alias.
        /// </summary>
        private EVirtualItem virtualitem = null;
        /// <summary>
        /// Gets an attribute value.
        /// </summary>
        public AttributeItems AttributeType { get; set; }
        #endregion
        #region Public properties
        /// <summary>
        /// No initializer, so a new attribute starts with Enabled false.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public ChildType Type { get => ChildType.Tag; set { } }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public string ItemID { get; set; }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public string ServerID { get; set; }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public ItemProperties Properties { get; set; } = new ItemProperties();
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public int Refs { get; set; } = 0;
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public uint TypeDefinition { get; set; } = 0;
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public BridgeAttribute(string name, string attributeID, AttributeItems itemtype, ItemProperties initialproperties, EVirtualItem item = null)
        {
            Name = name;
            ItemID = attributeID;
            virtualitem = item;
            AttributeType = itemtype;
            // A fresh ItemProperties is built and only five fields are copied, so later SetValue
            // writes never reach the caller's object. Other fields such as SourceTimestamp keep
            // their defaults. A null initialproperties throws NullReferenceException here.
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;
        }
        /// <summary>
        /// See <see cref="IDevice"/> for more information on this method.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            // Returns a new list of the current children, so children added later do not appear in
            // a list already returned.
            return Children.Values.ToList();
        }

        /// <summary>
        /// Decreases the number of reference to this item by one.
        /// </summary>
        /// <returns>The new count.</returns>
        public int DecreaseRef()
        {
            // Stops at zero, so extra releases return 0 rather than a negative count.
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        /// <summary>
        /// Increases the number of reference to this item by one.
        /// </summary>
        /// <returns>The new count.</returns>
        public int IncreaseRef()
        {
            // There is no upper bound; in the default unchecked context the count would wrap past
            // int.MaxValue.
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Sets the values of this attribute.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void SetValue(object value)
        {
            // The unqualified name ItemProperties means PlugIn.ItemProperties, because of the
            // using alias. This branch therefore handles the other ItemProperties type, whose
            // StatusCode is an object: its numeric Code is what gets stored.
            if (value is Resources.ItemProperties)
            {
                Resources.ItemProperties iprops = value as Resources.ItemProperties;
                Properties.Value = iprops.Value;
                Properties.StatusCode = iprops.StatusCode.Code;
                Properties.StatusCode = iprops.StatusCode.Code;
                Properties.SourceTimestamp = iprops.SourceTimestamp;
                Properties.ResultID = iprops.ResultID;
                // Every branch sets this flag, so any SetValue call marks the properties as
                // changed, even when the new value equals the old one.
                Properties.PendingPropertyUpdate = true;

                // Only this branch passes the update on to the children; the other two forms
                // change this attribute alone.
                SetAttributeValues(iprops);
            }
            else if (value is ItemProperties)
            {
                ItemProperties iprops = value as ItemProperties;
                Properties.Value = iprops.Value;
                Properties.StatusCode = iprops.StatusCode;
                Properties.SourceTimestamp = iprops.SourceTimestamp;
                Properties.ResultID = iprops.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else
            {
                // Any other value, including null, is stored as is, with Good status and the
                // current UTC time. For example, BMAddTrigger.Call passes true to its Success
                // child, which then holds true with Good status.
                Properties.Value = value;
                Properties.StatusCode = StatusCodes.Good;
                Properties.SourceTimestamp = DateTime.UtcNow;
                Properties.PendingPropertyUpdate = true;
            }
        }

        private void SetAttributeValues(Resources.ItemProperties props)
        {
            // Visits the direct children; CheckForUpdate then walks each child's own children
            // depth-first, so the whole subtree is reached.
            foreach (IDeviceChild attribute in Children.Values)
            {
                CheckForUpdate(attribute, props);
            }
        }

        private void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            SetValue(attribute, props);
            foreach (IDeviceChild childkids in attribute.Children.Values)
            {
                CheckForUpdate(childkids, props);
            }
        }
        private void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
            // The cast expects every child reached in the walk to be a BridgeAttribute; any other
            // child gives null here and throws NullReferenceException. No case changes the
            // attribute, so for every kind the walk leaves the children's values unchanged.
            switch ((attribute as BridgeAttribute).AttributeType)
            {
                case AttributeItems.SourceItem:
                case AttributeItems.DestinationItem:
                case AttributeItems.SourceComputer:
                case AttributeItems.SourceServer:
                case AttributeItems.SourceName:
                case AttributeItems.SourceItemID:
                case AttributeItems.SourceQuality:
                case AttributeItems.DestinationComputer:
                case AttributeItems.DestinationServer:
                case AttributeItems.DestinationName:
                case AttributeItems.DestinationItemID:
                case AttributeItems.DestinationQuality:
                case AttributeItems.BridgeStatus:
                case AttributeItems.BridgeState:
                case AttributeItems.UpdateRate:
                case AttributeItems.SourceAlias:
                case AttributeItems.DestinationAlias:
                case AttributeItems.Expression:
                case AttributeItems.ItemInformation:
                case AttributeItems.SynchronizeValues:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Runs this attribute's case first and then its children in dictionary order. A descendant
        /// that writes the same field overwrites the parent's value. For example, a SourceItem sets
        /// SourceQuality from its StatusCode, and a SourceQuality child then replaces it with its
        /// own Value text.
        /// </summary>
        internal void UpdateItemInformation(ItemInformation iteminfo)
        {
            switch (AttributeType)
            {
                case AttributeItems.SourceItem:
                    iteminfo.SourceValue = Properties.GetValueAsString();
                    // The stored timestamp is converted to local time and formatted with the
                    // current culture's long time pattern, so the same value can read differently
                    // on another machine.
                    iteminfo.SourceTimeStamp = Properties.SourceTimestamp.ToLocalTime().ToLongTimeString();
                    iteminfo.SourceQuality = Properties.StatusCode.ToString();
                    // With an unknown or missing data type, the type is taken from the first input
                    // item of the virtual item, and is null when there is no virtual item.
                    if (Properties.DataType == typeof(EItem.UnknownType) || Properties.DataType == null)
                        iteminfo.SourceDatatype = (virtualitem?.InputItems.FirstOrDefault() as EItem)?.Properties.DataType?.ToString();
                    else if (Properties.DataType != null)
                        iteminfo.SourceDatatype = Properties.DataType?.ToString();

                    // Null when there is no virtual item, when it has no input items, or when the
                    // first input is not an EItem.
                    iteminfo.SourceServerAlias = (virtualitem?.InputItems.FirstOrDefault() as EItem)?.Server.Alias;
                    break;
                case AttributeItems.SourceComputer:
                    iteminfo.SourceComputer = Properties.Value?.ToString();
                    break;
                case AttributeItems.SourceServer:
                    iteminfo.SourceServer = Properties.Value?.ToString();
                    break;
                case AttributeItems.SourceName:
                    iteminfo.SourceName = Properties.Value?.ToString();
                    break;
                case AttributeItems.SourceItemID:
                    iteminfo.SourceItemID = Properties.Value?.ToString();
                    break;
                case AttributeItems.SourceQuality:
                    iteminfo.SourceQuality = Properties.Value?.ToString();
                    break;
                case AttributeItems.SourceAlias:
                    iteminfo.SourceAlias = Properties.Value?.ToString();
                    break;
                case AttributeItems.DestinationItem:
                    iteminfo.DestinationValue = Properties.GetValueAsString();
                    iteminfo.DestinationQuality = Properties.StatusCode.ToString();
                    iteminfo.DestinationTimeStamp = Properties.SourceTimestamp.ToLocalTime().ToLongTimeString();
                    // With an unknown or missing data type, the type comes from the destination
                    // item of the virtual item, and is null when there is no virtual item.
                    if (Properties.DataType == typeof(EItem.UnknownType) || Properties.DataType == null)
                        iteminfo.DestinationDatatype = virtualitem?.DestinationItem?.Properties.DataType?.ToString();
                    else if (Properties.DataType != null)
                        iteminfo.DestinationDatatype = Properties.DataType?.ToString();

                    // Null when there is no virtual item or it has no destination item.
                    iteminfo.DestinationServerAlias = virtualitem?.DestinationItem?.Server.Alias;
                    break;
                case AttributeItems.DestinationComputer:
                    iteminfo.DestinationComputer = Properties.Value?.ToString();
                    break;
                case AttributeItems.DestinationServer:
                    iteminfo.DestinationServer = Properties.Value?.ToString();
                    break;
                case AttributeItems.DestinationName:
                    iteminfo.DestinationName = Properties.Value?.ToString();
                    break;
                case AttributeItems.DestinationItemID:
                    iteminfo.DestinationItemID = Properties.Value?.ToString();
                    break;
                case AttributeItems.DestinationQuality:
                    iteminfo.DestinationQuality = Properties.Value?.ToString();
                    break;
                case AttributeItems.DestinationAlias:
                    iteminfo.DestinationAlias = Properties.Value?.ToString();
                    break;
                case AttributeItems.BridgeStatus:
                    iteminfo.BridgeStatus = Properties.Value?.ToString();
                    break;
                case AttributeItems.BridgeState:
                    iteminfo.BridgeState = Properties.Value?.ToString();
                    break;
                case AttributeItems.UpdateRate:
                    // A value that is not a boxed int, null included, is reported as -1.
                    iteminfo.UpdateRate = Properties.Value is int ? (int)Properties.Value : -1;
                    break;
                // Argument attributes of the method classes contribute nothing to ItemInformation.
                case AttributeItems.InputArgument:
                    break;
                case AttributeItems.OutputArgument:
                    break;
                case AttributeItems.BridgeValue:
                    iteminfo.CalculationValue = Properties.GetValueAsString();
                    // The type reported here is the runtime type of the current value, not
                    // Properties.DataType, and it is null when the value is null.
                    iteminfo.CalculationDataType = Properties.Value?.GetType().ToString();
                    iteminfo.CalculationQuality = Properties.StatusCode.ToString();
                    iteminfo.CalculationTimeStamp = Properties.SourceTimestamp.ToLocalTime().ToLongTimeString();
                    break;
                case AttributeItems.MarkForDeletion:
                    // Like Enabled and Paused below, this needs a boxed bool. A null value throws
                    // NullReferenceException and any other type throws InvalidCastException.
                    iteminfo.MarkForDeletion = (bool)Properties.Value;
                    break;
                case AttributeItems.Enabled:
                    iteminfo.Enabled = (bool)Properties.Value;
                    break;
                case AttributeItems.Paused:
                    iteminfo.Paused = (bool)Properties.Value;
                    break;
                case AttributeItems.Trigger:
                    // Unlike the neighbouring cases there is no null check, so a null value throws
                    // here; ItemType does the same.
                    iteminfo.Trigger = Properties.Value.ToString();
                    break;
                case AttributeItems.Expression:
                    iteminfo.Expression = Properties.Value?.ToString();
                    break;
                case AttributeItems.ItemType:
                    iteminfo.ItemType = Properties.Value.ToString();
                    break;
                case AttributeItems.BufferQueueSize:
                    // The unboxing cast needs a boxed int exactly; a long, a short or a null value
                    // throws.
                    iteminfo.BufferQueueSize = (int)Properties.Value;
                    break;
                case AttributeItems.ItemInformation:
                    break;
                default:
                    break;
            }

            // Children that are not BridgeAttribute are skipped through the null-conditional call
            // rather than throwing.
            foreach (KeyValuePair<string, IDeviceChild> child in Children)
            {
                (child.Value as BridgeAttribute)?.UpdateItemInformation(iteminfo);
            }
        }
        public void AddValueToQueue(object value)
        {
        }
        #endregion
    }
}
