/*
 * Builds an OPC UA event-monitoring item from a set of filter settings, and supplies the browsing
 * helpers that decide which event fields to select. CreateMonitoredItem calls ConstructFilter,
 * which turns Severity, IgnoreSuppressedOrShelved and EventTypes into where-clause elements and
 * passes SelectClauses through unchanged. ConstructSelectClauses walks each event type's supertype
 * chain with BrowseSuperTypes. It then descends through aggregated children with the recursive
 * CollectFields, using ContainsPath to skip browse paths already present. Every server round trip
 * goes through Browse, which follows continuation points. With throwOnError false, failures come
 * back as null and the callers stop quietly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Opc.Ua.Client;
using Opc.Ua;

namespace Resources
{
    public class FilterDefinition
    {
        // object / server / area
        public NodeId AreaId;

        /// <summary>
        /// EventSeverity.Min turns the severity clause off in ConstructFilter. Any other value
        /// becomes a lower bound, compared as its ushort value.
        /// </summary>
        public EventSeverity Severity;

        /// <summary>
        /// Null or empty adds no OfType clauses. Otherwise each entry becomes one OfType element,
        /// and these are OR-ed together.
        /// </summary>
        public IList<NodeId> EventTypes;

        /// <summary>
        /// When false, ConstructFilter pushes a SuppressedOrShelved == false clause. When true, no
        /// such clause is added.
        /// </summary>
        public bool IgnoreSuppressedOrShelved;

        /// <summary>
        /// Assigned by reference as the filter's select clauses, so event fields arrive in this
        /// collection's order. ConstructFilter neither builds nor checks it.
        /// </summary>
        public SimpleAttributeOperandCollection SelectClauses;

        /// <summary>
        /// Creates a monitored item for receiving event notifications.
        /// This is just a normal monitored item that has event filter.
        /// It start sending events when the server adds the EventNotirier attribute of the object to the 
        /// list of monitoible attributes.
        /// </summary>
        public MonitoredItem CreateMonitoredItem(Session session)
        {
            // A null area falls back to the Server object, and the field keeps that value
            // afterwards.
            if (AreaId == null)
            {
                AreaId = ObjectIds.Server;
            }

            // create the monitored item.
            MonitoredItem monitoredItem = new MonitoredItem();

            monitoredItem.DisplayName = null;
            monitoredItem.StartNodeId = AreaId;
            monitoredItem.RelativePath = null;
            monitoredItem.NodeClass = NodeClass.Object;
            // Monitoring the EventNotifier attribute makes the server send event notifications
            // instead of data changes.
            monitoredItem.AttributeId = Attributes.EventNotifier;
            monitoredItem.IndexRange = null;
            monitoredItem.Encoding = null;
            monitoredItem.MonitoringMode = MonitoringMode.Reporting;
            monitoredItem.SamplingInterval = 0;
            // The largest possible queue is requested. Once the server's revised queue is full,
            // DiscardOldest drops the oldest events first.
            monitoredItem.QueueSize = uint.MaxValue;
            monitoredItem.DiscardOldest = true;
            // The filter is built once here. Later changes to Severity, EventTypes or
            // IgnoreSuppressedOrShelved only reach items created after them.
            monitoredItem.Filter = ConstructFilter(session);
            // Handle carries this definition, so notifications for the item can be traced back to
            // these settings.
            monitoredItem.Handle = this;

            return monitoredItem;
        }

        /// <summary>
        /// Reports whether any clause has exactly the same browse path, compared element by
        /// element; TypeDefinitionId and AttributeId are not compared. For example, [EnabledState,
        /// Id] matches a clause holding those two names in that order, while [EnabledState] fails
        /// the count check at once.
        /// </summary>
        public static bool ContainsPath(SimpleAttributeOperandCollection selectClause, QualifiedNameCollection browsePath)
        {
            for (int ii = 0; ii < selectClause.Count; ii++)
            {
                SimpleAttributeOperand clause = selectClause[ii];

                if (clause.BrowsePath.Count != browsePath.Count)
                {
                    continue;
                }

                bool found = true;

                for (int jj = 0; jj < clause.BrowsePath.Count; jj++)
                {
                    if (clause.BrowsePath[jj] != browsePath[jj])
                    {
                        found = false;
                        break;
                    }
                }

                if (found)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the list of fields that correspond to the supplied event type id.
        /// </summary>
        /// 
        public SimpleAttributeOperandCollection ConstructSelectClauses(Session session, params NodeId[] eventTypeIds)
        {
            // This code assumes the simple of case where only the direct subtypes of BaseEventType are allowed.
            SimpleAttributeOperandCollection operands = new SimpleAttributeOperandCollection();

            // This operand uses an empty browse path and the NodeId attribute on BaseEventType,
            // and it always sits at index 0 of the result.
            SimpleAttributeOperand always = new SimpleAttributeOperand();
            always.TypeDefinitionId = ObjectTypeIds.BaseEventType;
            always.AttributeId = Attributes.NodeId;
            always.BrowsePath = new QualifiedNameCollection();
            operands.Add(always);

            // With params, a call that passes no ids gets an empty array, not null, so only the
            // first operand is returned. The BaseEventType branch runs only when null is passed
            // explicitly.
            if (eventTypeIds != null)
            {
                for (int ii = 0; ii < eventTypeIds.Length; ii++)
                {
                    CollectFields(session, eventTypeIds[ii], operands);
                }
            }

            else
            {
                CollectFields(session, ObjectTypeIds.BaseEventType, operands);
            }

            return operands;
        }

        /// <summary>
        /// Constructs the event filter from the select clauses and the filter settings.
        /// </summary>
        /// 
        public EventFilter ConstructFilter(Session session)
        {
            // construct the event filter.

            EventFilter filter = new EventFilter();
            filter.SelectClauses = SelectClauses;

            // construct a filter.
            ContentFilter where = new ContentFilter();
            ContentFilterElement element;
            ContentFilterElement severity = null;
            ContentFilterElement suppressedOrShelved = null;

            // At Min no severity element is pushed, so severity stays null for the combining steps
            // below.
            if (Severity != EventSeverity.Min)
            {
                var severityOperand = new SimpleAttributeOperand();
                severityOperand.TypeDefinitionId = ObjectTypeIds.BaseEventType;
                severityOperand.BrowsePath.Add(BrowseNames.Severity);
                severityOperand.AttributeId = Attributes.Value;

                LiteralOperand severityValue = new LiteralOperand();
                severityValue.Value = new Variant((ushort)Severity);

                // Push appends an element to the where clause and returns it. The returned element
                // can then serve as an operand of later And and Or elements.
                severity = where.Push(FilterOperator.GreaterThanOrEqual, severityOperand, severityValue);
            }

            if (!IgnoreSuppressedOrShelved)
            {
                var suppressedOrShelvedOperand = new SimpleAttributeOperand();
                suppressedOrShelvedOperand.TypeDefinitionId = ObjectTypeIds.BaseEventType;
                suppressedOrShelvedOperand.BrowsePath.Add(BrowseNames.SuppressedOrShelved);
                suppressedOrShelvedOperand.AttributeId = Attributes.Value;

                LiteralOperand suppressedOrShelvedValue = new LiteralOperand();
                suppressedOrShelvedValue.Value = new Variant(false);

                suppressedOrShelved = where.Push(FilterOperator.Equals, suppressedOrShelvedOperand, suppressedOrShelvedValue);

                // From here severity holds the combined condition so far: either the And of both
                // clauses, or the suppression clause alone.
                if (severity != null)
                {
                    severity = where.Push(FilterOperator.And, severity, suppressedOrShelved);
                }
                else
                {
                    severity = suppressedOrShelved;
                }
            }

            if (EventTypes != null && EventTypes.Count > 0)
            {
                // From here, suppressedOrShelved is reused as the accumulator for the OR chain of
                // type tests. For EventTypes [A, B, C], the pushes are OfType A, OfType B, Or(A,
                // B), OfType C, then Or(previous, C).
                suppressedOrShelved = null;

                for (int ii = 0; ii < EventTypes.Count; ii++)
                {
                    LiteralOperand eventType = new LiteralOperand();
                    eventType.Value = new Variant(EventTypes[ii]);

                    element = where.Push(FilterOperator.OfType, eventType);

                    if (suppressedOrShelved != null)
                    {
                        suppressedOrShelved = where.Push(FilterOperator.Or, suppressedOrShelved, element);
                    }
                    else
                    {
                        suppressedOrShelved = element;
                    }
                }

                // The type chain is joined to the severity or suppression condition with a final
                // And only when such a condition exists. Otherwise the elements stay as pushed.
                if (severity != null)
                {
                    where.Push(FilterOperator.And, severity, suppressedOrShelved);
                }
            }

            // With Severity at Min, IgnoreSuppressedOrShelved true and no EventTypes, this where
            // clause has no elements.
            filter.WhereClause = where;
            return filter;
        }

        /// <summary>
        /// Collects the fields of one event type. Supertypes are visited from the top of the
        /// hierarchy down and the type itself last, so inherited fields are added before the
        /// subtype's own. foundNodes and the empty parentPath are shared across this whole walk.
        /// </summary>
        private void CollectFields(Session session, NodeId eventTypeId, SimpleAttributeOperandCollection eventFields)
        {
            // get the super type hierarchy.
            ReferenceDescriptionCollection supertypes = BrowseSuperTypes(session, eventTypeId, false);

            // Null means the supertype browse failed, and nothing is added for this type.
            if (supertypes == null)
                return;

            // node found.
            Dictionary<NodeId, QualifiedNameCollection> foundNodes = new Dictionary<NodeId, QualifiedNameCollection>();
            QualifiedNameCollection parentPath = new QualifiedNameCollection();

            for (int ii = supertypes.Count - 1; ii >= 0; ii--)
            {
                CollectFields(session, (NodeId)supertypes[ii].NodeId, parentPath, eventFields, foundNodes);
            }

            CollectFields(session, eventTypeId, parentPath, eventFields, foundNodes);
        }

        /// <summary>
        /// Browses forward Aggregates references, subtypes included, to Variable and Object
        /// children. It adds one operand per new browse path and recurses into each child. Every
        /// operand is typed as BaseEventType, whatever node it was found under.
        /// </summary>
        private void CollectFields(Session session, NodeId nodeId, QualifiedNameCollection parentPath, SimpleAttributeOperandCollection eventFields, Dictionary<NodeId, QualifiedNameCollection> foundNodes)
        {
            BrowseDescription nodeToBrowse = new BrowseDescription();

            nodeToBrowse.NodeId = nodeId;
            nodeToBrowse.BrowseDirection = BrowseDirection.Forward;
            nodeToBrowse.ReferenceTypeId = ReferenceTypeIds.Aggregates;
            nodeToBrowse.IncludeSubtypes = true;
            nodeToBrowse.NodeClassMask = (uint)(NodeClass.Variable | NodeClass.Object);
            nodeToBrowse.ResultMask = (uint)BrowseResultMask.All;

            // Because throwOnError is false, a failed browse returns null here and this level is
            // skipped.
            ReferenceDescriptionCollection fields = Browse(session, nodeToBrowse, false);
            if (fields == null)
                return;

            for (int ii = 0; ii < fields.Count; ii++)
            {
                ReferenceDescription field = fields[ii];

                // ignore external references.
                if (field.NodeId.IsAbsolute)
                {
                    continue;
                }

                // found a event field.
                QualifiedNameCollection browsePath = new QualifiedNameCollection(parentPath);
                // parentPath is copied before extending, so sibling fields don't share one path.
                // For example, child Id under EnabledState gets [EnabledState, Id].
                browsePath.Add(field.BrowseName);

                if (!ContainsPath(eventFields, browsePath))
                {
                    SimpleAttributeOperand attributeOperand = new SimpleAttributeOperand();
                    attributeOperand.TypeDefinitionId = ObjectTypeIds.BaseEventType;
                    attributeOperand.BrowsePath = browsePath;

                    // Variables are selected by their Value attribute, objects by their NodeId.
                    attributeOperand.AttributeId = (uint)field.NodeClass == (uint)NodeClass.Variable ? Attributes.Value : Attributes.NodeId;

                    eventFields.Add(attributeOperand);
                }

                // fetch substructure.
                NodeId fieldId = (NodeId)field.NodeId;

                // Each node id is descended into at most once. If the same node is reached by a
                // second path, its children are not collected again under that path. This also
                // ends the recursion on reference cycles.
                if (!foundNodes.ContainsKey(fieldId))
                {
                    foundNodes.Add(fieldId, browsePath);
                    CollectFields(session, (NodeId)field.NodeId, browsePath, eventFields, foundNodes);
                }
            }
        }



        /// <summary>
        /// Finds the super types for the specified type.
        /// </summary>
        /// <remarks>
        /// Returns the reference descriptions for the super type hierarchy. This includes
        /// all levels up to but not including the specified node id.
        /// </remarks>
        public static ReferenceDescriptionCollection BrowseSuperTypes(
            Session session,
            NodeId typeId,
            bool throwOnError)
        {
            // Results are nearest first. For a type T under P under Q, the list is [P, Q, …] up to
            // the top of the hierarchy, and never includes T itself.
            ReferenceDescriptionCollection supertypes = new ReferenceDescriptionCollection();

            try
            {
                BrowseDescription nodeToBrowse = new BrowseDescription();

                nodeToBrowse.NodeId = typeId;
                nodeToBrowse.BrowseDirection = BrowseDirection.Inverse;
                nodeToBrowse.ReferenceTypeId = ReferenceTypeIds.HasSubtype;
                nodeToBrowse.IncludeSubtypes = false;
                // A NodeClassMask of 0 accepts every node class.
                nodeToBrowse.NodeClassMask = 0;
                nodeToBrowse.ResultMask = (uint)BrowseResultMask.All;

                ReferenceDescriptionCollection references = Browse(session, nodeToBrowse, throwOnError);

                // The walk ends in three cases: a level returns no references, Browse returns null
                // after a failure (the partial list is kept), or an absolute node id is reached.
                while (references != null && references.Count > 0)
                {
                    // should never be more than one parent type.
                    supertypes.Add(references[0]);

                    // quit if parent is in another address space.
                    if (references[0].NodeId.IsAbsolute)
                    {
                        break;
                    }

                    // get references for parent type.
                    nodeToBrowse.NodeId = (NodeId)references[0].NodeId;
                    references = Browse(session, nodeToBrowse, throwOnError);
                }

                return supertypes;
            }
            catch (Exception e)
            {
                // With throwOnError the exception is wrapped as BadUnexpectedError. Otherwise null
                // is returned, and CollectFields treats that as no fields.
                if (throwOnError)
                {
                    throw new ServiceResultException(e, StatusCodes.BadUnexpectedError);
                }

                return null;
            }
        }

        /// <summary>
        /// Browses the references for the node.
        /// </summary>
        public static ReferenceDescriptionCollection Browse(
            Session session,
            BrowseDescription nodeToBrowse,
            bool throwOnError)
        {
            try
            {
                ReferenceDescriptionCollection references = new ReferenceDescriptionCollection();

                // start the browse operation.
                BrowseDescriptionCollection nodesToBrowse = new BrowseDescriptionCollection();
                nodesToBrowse.Add(nodeToBrowse);

                BrowseResultCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;

                // A maximum-references argument of zero leaves the per-call limit to the server,
                // which may then return a continuation point.
                session.Browse(
                    null,
                    null,
                    0,
                    nodesToBrowse,
                    out results,
                    out diagnosticInfos);

                // ValidateResponse checks that the result count matches the single request, so
                // results[0] exists below.
                ClientBase.ValidateResponse(results, nodesToBrowse);
                ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToBrowse);

                while (true)
                {
                    // A bad status on any page aborts the whole browse, and the catch turns it
                    // into null or a wrapped exception.
                    if (StatusCode.IsBad(results[0].StatusCode))
                    {
                        throw new ServiceResultException(results[0].StatusCode);
                    }

                    // process results.
                    for (int ii = 0; ii < results[0].References.Count; ii++)
                    {
                        references.Add(results[0].References[ii]);
                    }

                    // check if all references have been fetched.
                    if (results[0].References.Count == 0 || results[0].ContinuationPoint == null)
                    {
                        break;
                    }

                    // continue browsing.
                    ByteStringCollection continuationPoints = new ByteStringCollection();
                    continuationPoints.Add(results[0].ContinuationPoint);

                    // Passing false for releaseContinuationPoints asks for the next page. results
                    // is replaced, so the next pass checks the new page's status.
                    session.BrowseNext(
                        null,
                        false,
                        continuationPoints,
                        out results,
                        out diagnosticInfos);

                    ClientBase.ValidateResponse(results, continuationPoints);
                    ClientBase.ValidateDiagnosticInfos(diagnosticInfos, continuationPoints);
                }

                return references;
            }
            catch (Exception e)
            {
                if (throwOnError)
                {
                    throw new ServiceResultException(e, StatusCodes.BadUnexpectedError);
                }

                return null;
            }
        }
    }
}
