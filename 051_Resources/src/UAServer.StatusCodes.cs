/*
 * Turns an OPC UA status code into a fixed English sentence that describes it, for display or
 * logging by the rest of the server. A single internal static method switches on the full numeric
 * value of the code and appends the matching sentence to an initially empty string. Only exact
 * matches produce text, and any code without a case label yields an empty string rather than null.
 * The method reads no server state, so it can be called from any thread without a server instance,
 * and no call order is required.
 */
using Opc.Ua.Security;
using Opc.Ua;
using System.Collections.Concurrent;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Resources
{
    public partial class UAServer : EServer, IXmlSerializable, IHistorical, IAlarmsConditions
    {


        /// <summary>
        /// Maps one status code to its description through a single switch, and returns an empty
        /// string when no case label matches. Because the method is static and touches no fields of
        /// the partial server class, its result depends only on the argument. For example, a status
        /// whose Code equals StatusCodes.BadTimeout enters that one case, turns the empty string
        /// into "The operation timed out.", leaves the switch on break and is returned. The caller
        /// must check for an empty string, because a null result never occurs here.
        /// </summary>
        internal static string GetStatusCodeMessage(StatusCode statusCode)
        {
            // Starts empty so that the default branch and every unmatched code return "" instead
            // of null. Each case appends to it exactly once and then breaks, so the string never
            // collects text from more than one case, and the += on an empty string works the same
            // as a plain assignment.
            string result = "";

            // Switches on Code, the whole 32-bit value, not just its severity or sub-code part. A
            // label therefore matches only when every bit is equal. A status that carries extra
            // low-order flag bits on top of a known constant matches nothing, drops to default and
            // comes back as an empty string. C# rejects duplicate constant case labels at compile
            // time, so each code has at most one message. Adding a code that is already listed
            // will not build.
            switch (statusCode.Code)
            {
                // Generic Bad code. This is the only case that adds a number: the constant is
                // concatenated through its decimal string form, so the message ends with the
                // code's digits instead of a purely textual description. StatusCodes.Good has no
                // case anywhere in the switch, so a plain good status yields an empty string, not
                // a success message.
                case StatusCodes.Bad: result += "An error occurred with a generic bad error code of: " + StatusCodes.Bad; break;
                // General server-side failures that are not tied to any specific service, such as
                // unexpected errors, internal faults, memory exhaustion and missing operating
                // system resources. The four messages stay separate so a reader can tell a
                // configuration or programming error from a resource shortage.
                case StatusCodes.BadUnexpectedError: result += "An unexpected error occurred."; break;
                case StatusCodes.BadInternalError: result += "An internal error occurred as a result of a programming or configuration error."; break;
                case StatusCodes.BadOutOfMemory: result += "Not enough memory to complete the operation."; break;
                case StatusCodes.BadResourceUnavailable: result += "An operating system resource is not available."; break;
                // Transport and serialization failures. The encoding and decoding cases describe
                // invalid data, while the limit cases tell apart the stack's own encoding limits,
                // a request too large for the server, and a response too large for the client.
                // They report which side's limit was hit, so that side is the one to check.
                case StatusCodes.BadCommunicationError: result += "A low level communication error occurred."; break;
                case StatusCodes.BadEncodingError: result += "Encoding halted because of invalid data in the objects being serialized."; break;
                case StatusCodes.BadDecodingError: result += "Decoding halted because of invalid data in the stream."; break;
                case StatusCodes.BadEncodingLimitsExceeded: result += "The message encoding/decoding limits imposed by the stack have been exceeded."; break;
                case StatusCodes.BadRequestTooLarge: result += "The request message size exceeds limits set by the server."; break;
                case StatusCodes.BadResponseTooLarge: result += "The response message size exceeds limits set by the client."; break;
                case StatusCodes.BadUnknownResponse: result += "An unrecognized response was received from the server."; break;
                // Service-level availability: timeout, unsupported service, and three shutdown or
                // disconnection states. BadServerNotConnected describes the client's view, while
                // BadShutdown and BadServerHalted describe the application or server stopping.
                // Each of these is a separate code, so each needs its own label.
                case StatusCodes.BadTimeout: result += "The operation timed out."; break;
                case StatusCodes.BadServiceUnsupported: result += "The server does not support the requested service."; break;
                case StatusCodes.BadShutdown: result += "The operation was cancelled because the application is shutting down."; break;
                case StatusCodes.BadServerNotConnected: result += "The operation could not complete because the client is not connected to the server."; break;
                case StatusCodes.BadServerHalted: result += "The server has stopped and cannot process any requests."; break;
                // Request-size problems. An empty operation list gets its own message that names
                // the empty list, which makes it easy to tell apart from the "too many" cases that
                // follow. BadDataTypeIdUnknown relates to extension object (de)serialization, not
                // to request size.
                case StatusCodes.BadNothingToDo: result += "There was nothing to do because the client passed a list of operations with no elements."; break;
                case StatusCodes.BadTooManyOperations: result += "The request could not be processed because it specified too many operations."; break;
                case StatusCodes.BadTooManyMonitoredItems: result += "The request could not be processed because there are too many monitored items in the subscription."; break;
                case StatusCodes.BadDataTypeIdUnknown: result += "The extension object cannot be (de)serialized because the data type id is not recognized."; break;
                // Certificate validation results. Every check has a leaf-certificate form and a
                // separate issuer form (time validity, use, revocation status, revoked). The
                // issuer variants are different codes, so a rejection anywhere in the chain
                // produces a message that shows whether the leaf or an issuer failed.
                case StatusCodes.BadCertificateInvalid: result += "The certificate provided as a parameter is not valid."; break;
                case StatusCodes.BadSecurityChecksFailed: result += "An error occurred verifying security."; break;
                case StatusCodes.BadCertificateTimeInvalid: result += "The certificate has expired or is not yet valid."; break;
                case StatusCodes.BadCertificateIssuerTimeInvalid: result += "An issuer certificate has expired or is not yet valid.";    break;
                case StatusCodes.BadCertificateHostNameInvalid: result += "The HostName used to connect to a server does not match a HostName in the certificate."; break;
                case StatusCodes.BadCertificateUriInvalid: result += "The URI specified in the ApplicationDescription does not match the URI in the certificate."; break;
                case StatusCodes.BadCertificateUseNotAllowed: result += "The certificate may not be used for the requested operation."; break;
                case StatusCodes.BadCertificateIssuerUseNotAllowed: result += "The issuer certificate may not be used for the requested operation."; break;
                case StatusCodes.BadCertificateUntrusted: result += "The certificate is not trusted."; break;
                case StatusCodes.BadCertificateRevocationUnknown: result += "It was not possible to determine if the certificate has been revoked."; break;
                case StatusCodes.BadCertificateIssuerRevocationUnknown: result += "It was not possible to determine if the issuer certificate has been revoked."; break;
                case StatusCodes.BadCertificateRevoked: result += "The certificate has been revoked."; break;
                case StatusCodes.BadCertificateIssuerRevoked: result += "The issuer certificate has been revoked."; break;
                // The last certificate case. An incomplete chain is reported apart from untrusted
                // or revoked certificates, because each is a distinct code with its own label.
                case StatusCodes.BadCertificateChainIncomplete: result += "The certificate chain is incomplete."; break;
                // User identity outcomes. Denied access to an operation, a malformed identity
                // token and a valid but rejected token are three separate codes, so the message
                // shows whether the problem was the token's form or the server's decision about
                // it.
                case StatusCodes.BadUserAccessDenied: result += "User does not have permission to perform the requested operation."; break;
                case StatusCodes.BadIdentityTokenInvalid: result += "The user identity token is not valid."; break;
                case StatusCodes.BadIdentityTokenRejected: result += "The user identity token is valid but the server has rejected it."; break;
                // Secure channel, session, subscription and request-header validity.
                // BadSessionClosed and BadSessionNotActivated differ in that the second names
                // ActivateSession as the missing step, so a caller seeing it knows the session
                // exists but was never activated.
                case StatusCodes.BadSecureChannelIdInvalid: result += "The specified secure channel is no longer valid."; break;
                case StatusCodes.BadInvalidTimestamp: result += "The timestamp is outside the range allowed by the server."; break;
                case StatusCodes.BadNonceInvalid: result += "The nonce does appear to be not a random value or it is not the correct length."; break;
                case StatusCodes.BadSessionIdInvalid: result += "The session id is not valid."; break;
                case StatusCodes.BadSessionClosed: result += "The session was closed by the client."; break;
                case StatusCodes.BadSessionNotActivated: result += "The session cannot be used because ActivateSession has not been called."; break;
                case StatusCodes.BadSubscriptionIdInvalid: result += "The subscription id is not valid."; break;
                // Request-level parameter problems and client-side cancellation.
                // BadRequestCancelledByClient is a different code from
                // BadRequestCancelledByRequest further down, which names the Cancel service, so
                // two labels cover the two cancellation routes.
                case StatusCodes.BadRequestHeaderInvalid: result += "The header for the request is missing or invalid."; break;
                case StatusCodes.BadTimestampsToReturnInvalid: result += "The timestamps to return parameter is invalid."; break;
                case StatusCodes.BadRequestCancelledByClient: result += "The request was cancelled by the client."; break;
                case StatusCodes.BadTooManyArguments: result += "Too many arguments were provided."; break;
                // License states: expired, limits exceeded, and no license present. Each text
                // names its case, so expired, exhausted and missing licenses can be told apart
                // from the message alone.
                case StatusCodes.BadLicenseExpired: result += "The server requires a license to operate in general or to perform a service or operation, but existing license is expired."; break;
                case StatusCodes.BadLicenseLimitsExceeded: result += "The server has limits on number of allowed operations / objects, based on installed licenses, and these limits where exceeded."; break;
                case StatusCodes.BadLicenseNotAvailable: result += "The server does not have a license which is required to operate in general or to perform a service or operation."; break;
                // Good and informational codes are placed among the Bad codes. The position of a
                // case label has no effect, because the switch compares constants by equality, so
                // severities can be mixed and new entries can go anywhere without changing which
                // message a code gets.
                case StatusCodes.GoodSubscriptionTransferred: result += "The subscription was transferred to another session."; break;
                case StatusCodes.GoodCompletesAsynchronously: result += "The processing will complete asynchronously."; break;
                case StatusCodes.GoodOverload: result += "Sampling has slowed down due to resource limitations."; break;
                case StatusCodes.GoodClamped: result += "The value written was accepted but was clamped."; break;
                // Data-source states in which no value can be delivered yet. BadNoCommunication is
                // defined but has no connection and no last known value, while
                // BadWaitingForInitialData means the server is still obtaining values from the
                // source.
                case StatusCodes.BadNoCommunication: result += "Communication with the data source is defined, but not established, and there is no last known value available."; break;
                case StatusCodes.BadWaitingForInitialData: result += "Waiting for the server to obtain values from the underlying data source."; break;
                // Node addressing and attribute access. Node id syntax errors and unknown node ids
                // are separate, as are index-range syntax errors and ranges that hold no data, so
                // the message shows whether the request was malformed or just pointed at nothing.
                case StatusCodes.BadNodeIdInvalid: result += "The syntax of the node id is not valid."; break;
                case StatusCodes.BadNodeIdUnknown: result += "The node id refers to a node that does not exist in the server address space."; break;
                case StatusCodes.BadAttributeIdInvalid: result += "The attribute is not supported for the specified Node."; break;
                case StatusCodes.BadIndexRangeInvalid: result += "The syntax of the index range parameter is invalid."; break;
                case StatusCodes.BadIndexRangeNoData: result += "No data exists within the range of indexes specified."; break;
                case StatusCodes.BadDataEncodingInvalid: result += "The data encoding is invalid."; break;
                case StatusCodes.BadDataEncodingUnsupported: result += "The server does not support the requested data encoding for the node."; break;
                // Access-level denials split by direction: reading or subscribing versus writing.
                // BadOutOfRange through BadNotImplemented are general outcomes that many services
                // share, so their texts name no particular service.
                case StatusCodes.BadNotReadable: result += "The access level does not allow reading or subscribing to the Node."; break;
                case StatusCodes.BadNotWritable: result += "The access level does not allow writing to the Node."; break;
                case StatusCodes.BadOutOfRange: result += "The value was out of range."; break;
                case StatusCodes.BadNotSupported: result += "The requested operation is not supported."; break;
                case StatusCodes.BadNotFound: result += "A requested item was not found or a search operation ended without success."; break;
                case StatusCodes.BadObjectDeleted: result += "The object cannot be used because it has been deleted."; break;
                case StatusCodes.BadNotImplemented: result += "Requested operation is not implemented."; break;
                // Monitored-item and filter validation. A filter that is invalid, one the server
                // does not support, and one that cannot be combined with the chosen attribute each
                // have their own code and message.
                case StatusCodes.BadMonitoringModeInvalid: result += "The monitoring mode is invalid."; break;
                case StatusCodes.BadMonitoredItemIdInvalid: result += "The monitoring item id does not refer to a valid monitored item."; break;
                case StatusCodes.BadMonitoredItemFilterInvalid: result += "The monitored item filter parameter is not valid."; break;
                case StatusCodes.BadMonitoredItemFilterUnsupported: result += "The server does not support the requested monitored item filter."; break;
                case StatusCodes.BadFilterNotAllowed: result += "A monitoring filter cannot be used in combination with the attribute specified."; break;
                // Content and event filter failures, split into a missing structure, an invalid
                // filter, operator problems (unrecognized versus unsupported), operand count and
                // validity, element references and literal values. The operator cases tell an
                // unknown operator apart from a known one that the server does not implement.
                case StatusCodes.BadStructureMissing: result += "A mandatory structured parameter was missing or null."; break;
                case StatusCodes.BadEventFilterInvalid: result += "The event filter is not valid."; break;
                case StatusCodes.BadContentFilterInvalid: result += "The content filter is not valid."; break;
                case StatusCodes.BadFilterOperatorInvalid: result += "An unregognized operator was provided in a filter."; break;
                case StatusCodes.BadFilterOperatorUnsupported: result += "A valid operator was provided, but the server does not provide support for this filter operator."; break;
                case StatusCodes.BadFilterOperandCountMismatch: result += "The number of operands provided for the filter operator was less then expected for the operand provided."; break;
                case StatusCodes.BadFilterOperandInvalid: result += "The operand used in a content filter is not valid."; break;
                case StatusCodes.BadFilterElementInvalid: result += "The referenced element is not a valid element in the content filter."; break;
                case StatusCodes.BadFilterLiteralInvalid: result += "The referenced literal is not a valid value."; break;
                // Continuation-point cases for browsing. An expired or unknown point and running
                // out of points are separate codes, so each is given its own label.
                case StatusCodes.BadContinuationPointInvalid: result += "The continuation point provide is longer valid."; break;
                case StatusCodes.BadNoContinuationPoints: result += "The operation could not be processed because all continuation points have been allocated."; break;
                case StatusCodes.BadReferenceTypeIdInvalid: result += "The operation could not be processed because all continuation points have been allocated."; break;
                // Browse arguments and view membership. A node that exists but lies outside the
                // requested view gets its own text, separate from BadNodeIdUnknown.
                case StatusCodes.BadBrowseDirectionInvalid: result += "The browse direction is not valid."; break;
                case StatusCodes.BadNodeNotInView: result += "The node is not part of the view."; break;
                // Server registration and discovery inputs: a malformed ServerUri, a missing
                // ServerName, a missing DiscoveryUrl and an invalid semaphore file each have a
                // separate label.
                case StatusCodes.BadServerUriInvalid: result += "The ServerUri is not a valid URI."; break;
                case StatusCodes.BadServerNameMissing: result += "No ServerName was specified."; break;
                case StatusCodes.BadDiscoveryUrlMissing: result += "No DiscoveryUrl was specified."; break;
                case StatusCodes.BadSempahoreFileMissing: result += "The semaphore file specified by the client is not valid."; break;
                // Secure channel and session-establishment checks, including security mode and
                // policy rejection, session limits and the two signature checks. The user-token
                // signature and the application-certificate signature are different codes and so
                // get different messages.
                case StatusCodes.BadRequestTypeInvalid: result += "The security token request type is not valid."; break;
                case StatusCodes.BadSecurityModeRejected: result += "The security mode does not meet the requirements set by the server."; break;
                case StatusCodes.BadSecurityPolicyRejected: result += "The security policy does not meet the requirements set by the server."; break;
                case StatusCodes.BadTooManySessions: result += "The server has reached its maximum number of sessions."; break;
                case StatusCodes.BadUserSignatureInvalid: result += "The user token signature is missing or invalid."; break;
                case StatusCodes.BadApplicationSignatureInvalid: result += "The signature generated with the client certificate is missing or invalid."; break;
                // Remaining activation outcomes. BadRequestCancelledByRequest names the Cancel
                // service, which sets it apart from the plain client cancellation case above.
                case StatusCodes.BadNoValidCertificates: result += "The client did not provide at least one software certificate that is valid and meets the profile requirements for the server."; break;
                case StatusCodes.BadIdentityChangeNotSupported: result += "The server does not support changing the user identity assigned to the session."; break;
                case StatusCodes.BadRequestCancelledByRequest: result += "The request was cancelled by the client with the Cancel service."; break;
                // Node management results for adding nodes and references. Parent, source, target
                // and type-definition problems each have their own code, so the message names
                // which end or part of the new node or reference was rejected.
                case StatusCodes.BadParentNodeIdInvalid: result += "The parent node id does not to refer to a valid node."; break;
                case StatusCodes.BadReferenceNotAllowed: result += "The reference could not be created because it violates constraints imposed by the data model."; break;
                case StatusCodes.BadNodeIdRejected: result += "The requested node id was reject because it was either invalid or server does not allow node ids to be specified by the client."; break;
                case StatusCodes.BadNodeIdExists: result += "The requested node id is already used by another node."; break;
                case StatusCodes.BadNodeClassInvalid: result += "The node class is not valid."; break;
                case StatusCodes.BadBrowseNameInvalid: result += "The browse name is invalid."; break;
                case StatusCodes.BadBrowseNameDuplicated: result += "The browse name is not unique among nodes that share the same relationship with the parent."; break;
                case StatusCodes.BadNodeAttributesInvalid: result += "The node attributes are not valid for the node class."; break;
                case StatusCodes.BadTypeDefinitionInvalid: result += "The type definition node id does not reference an appropriate type node."; break;
                case StatusCodes.BadSourceNodeIdInvalid: result += "The source node id does not reference a valid node."; break;
                case StatusCodes.BadTargetNodeIdInvalid: result += "The target node id does not reference a valid node."; break;
                // Reference-creation constraints and delete results. UncertainReferenceNotDeleted
                // is an Uncertain code, not a Bad one: the delete went ahead but some target
                // references remained, so its text describes a partial outcome rather than a
                // failure.
                case StatusCodes.BadDuplicateReferenceNotAllowed: result += "The reference type between the nodes is already defined."; break;
                case StatusCodes.BadInvalidSelfReference: result += "The server does not allow this type of self reference on this node."; break;
                case StatusCodes.BadReferenceLocalOnly: result += "The reference type is not valid for a reference to a remote server."; break;
                case StatusCodes.BadNoDeleteRights: result += "The server will not allow the node to be deleted."; break;
                case StatusCodes.UncertainReferenceNotDeleted: result += "The server was not able to delete all target references."; break;
                // View and remote-reference outcomes. UncertainNotAllNodesAvailable and
                // GoodResultsMayBeIncomplete both warn of possibly incomplete results but carry
                // different severities, and only the code's severity, not this text, tells them
                // apart.
                case StatusCodes.BadServerIndexInvalid: result += "The server index is not valid."; break;
                case StatusCodes.BadViewIdUnknown: result += "The view id does not refer to a valid view node."; break;
                case StatusCodes.BadViewTimestampInvalid: result += "The view timestamp is not available or not supported."; break;
                case StatusCodes.BadViewParameterMismatch: result += "The view parameters are not consistent with each other."; break;
                case StatusCodes.BadViewVersionInvalid: result += "The view version is not available or not supported."; break;
                case StatusCodes.UncertainNotAllNodesAvailable: result += "The list of references may not be complete because the underlying system is not available.";break;
                case StatusCodes.GoodResultsMayBeIncomplete: result += "The server should have followed a reference to a node in a remote server but did not. The result set may be incomplete."; break;
                // Path translation and query outcomes. Too many matches, a query too complex for
                // server resources, and no match at all are three separate codes, so an empty
                // result can be told apart from a rejected one.
                case StatusCodes.BadNotTypeDefinition: result += "The provided Nodeid was not a type definition nodeid."; break;
                case StatusCodes.UncertainReferenceOutOfServer: result += "One of the references to follow in the relative path references to a node in the address space in another server."; break;
                case StatusCodes.BadTooManyMatches: result += "The requested operation has too many matches to return."; break;
                case StatusCodes.BadQueryTooComplex: result += "The requested operation requires too many resources in the server."; break;
                case StatusCodes.BadNoMatch: result += "The requested operation has no match to return."; break;
                // Read and history-read parameter checks. BadSecurityModeInsufficient sits here as
                // a separate code saying the operation is not allowed over the current secure
                // channel, even though the session is otherwise valid.
                case StatusCodes.BadMaxAgeInvalid: result += "The max age parameter is invalid."; break;
                case StatusCodes.BadSecurityModeInsufficient: result += "The operation is not permitted over the current secure channel."; break;
                case StatusCodes.BadHistoryOperationInvalid: result += "The history details parameter is not valid."; break;
                case StatusCodes.BadHistoryOperationUnsupported: result += "The server does not support the requested operation."; break;
                case StatusCodes.BadInvalidTimestampArgument: result += "The defined timestamp to return was invalid."; break;
                // Write and method-call validation. BadWriteNotSupported concerns the combination
                // of value, status and timestamps, while BadTypeMismatch concerns the value's
                // type, so a failed write tells which of the two was wrong.
                case StatusCodes.BadWriteNotSupported: result += "The server does not support writing the combination of value, status and timestamps provided."; break;
                case StatusCodes.BadTypeMismatch: result += "The value supplied for the attribute is not of the same type as the attribute's value."; break;
                case StatusCodes.BadMethodInvalid: result += "The method id does not refer to a method for the specified object."; break;
                case StatusCodes.BadArgumentsMissing: result += "The client did not specify all of the input arguments for the method."; break;
                // Subscription and publish-queue limits, plus republish outcomes.
                // BadSequenceNumberUnknown and BadMessageNotAvailable separate a sequence number
                // the server never knew from a message that existed but is no longer held.
                case StatusCodes.BadTooManySubscriptions: result += "The server has reached its  maximum number of subscriptions."; break;
                case StatusCodes.BadTooManyPublishRequests: result += "The server has reached the maximum number of queued publish requests."; break;
                case StatusCodes.BadNoSubscription: result += "There is no subscription available for this session."; break;
                case StatusCodes.BadSequenceNumberUnknown: result += "The sequence number is unknown to the server."; break;
                case StatusCodes.BadMessageNotAvailable: result += "The requested notification message is no longer available."; break;
                case StatusCodes.BadInsufficientClientProfile: result += "The client of the current session does not support one or more Profiles that are necessary for the subscription."; break;
                case StatusCodes.BadStateNotActive: result += "The sub-state machine is not currently active."; break;
                // Binary TCP transport errors. Each BadTcp code has its own label even where the
                // wording is close to a non-TCP counterpart, such as BadTcpInternalError versus
                // BadInternalError, because the codes differ.
                case StatusCodes.BadTcpServerTooBusy: result += "The server cannot process the request because it is too busy."; break;
                case StatusCodes.BadTcpMessageTypeInvalid: result += "The type of the message specified in the header invalid."; break;
                case StatusCodes.BadTcpSecureChannelUnknown: result += "The SecureChannelId and/or TokenId are not currently in use."; break;
                case StatusCodes.BadTcpMessageTooLarge: result += "The size of the message specified in the header is too large."; break;
                case StatusCodes.BadTcpNotEnoughResources: result += "There are not enough resources to process the request."; break;
                case StatusCodes.BadTcpInternalError: result += "An internal error occurred."; break;
                case StatusCodes.BadTcpEndpointUrlInvalid: result += "The server does not recognize the QueryString specified."; break;
                // Request delivery and secure channel lifetime, ending with protocol version
                // mismatch. Interruption before sending and a timeout during processing are
                // separate codes, so the text shows at which stage the request failed.
                case StatusCodes.BadRequestInterrupted: result += "The request could not be sent because of a network interruption."; break;
                case StatusCodes.BadRequestTimeout: result += "Timeout occurred while processing the request."; break;
                case StatusCodes.BadSecureChannelClosed: result += "The secure channel has been closed."; break;
                case StatusCodes.BadSecureChannelTokenUnknown: result += "The token has expired or is not recognized."; break;
                case StatusCodes.BadSequenceNumberInvalid: result += "The sequence number is not valid."; break;
                case StatusCodes.BadProtocolVersionUnsupported: result += "The applications do not have compatible protocol versions."; break;
                // Value-quality codes that describe why a data value is bad or uncertain:
                // configuration, an unconnected source, device, sensor or service failures, and
                // the Uncertain variants for last usable, substitute, initial or out-of-limit
                // values.
                case StatusCodes.BadConfigurationError: result += "There is a problem with the configuration that affects the usefulness of the value."; break;
                case StatusCodes.BadNotConnected: result += "The variable should receive its value from another variable, but has never been configured to do so."; break;
                case StatusCodes.BadDeviceFailure: result += "There has been a failure in the device/data source that generates the value that has affected the value."; break;
                case StatusCodes.BadSensorFailure: result += "There has been a failure in the sensor from which the value is derived by the device/data source."; break;
                case StatusCodes.BadOutOfService: result += "The source of the data is not operational."; break;
                case StatusCodes.BadDeadbandFilterInvalid: result += "The deadband filter is not valid."; break;
                // The Uncertain quality codes. These come with values that can still be used with
                // care, so their messages say where the value came from (last good value, manual
                // override, initial value, sensor limit) instead of reporting a failure.
                case StatusCodes.UncertainNoCommunicationLastUsableValue: result += "Communication to the data source has failed. The variable value is the last value that had a good quality."; break;
                case StatusCodes.UncertainLastUsableValue: result += "Whatever was updating this value has stopped doing so."; break;
                case StatusCodes.UncertainSubstituteValue: result += "The value is an operational value that was manually overwritten."; break;
                case StatusCodes.UncertainInitialValue: result += "The value is an initial value for a variable that normally receives its value from another variable."; break;
                case StatusCodes.UncertainSensorNotAccurate: result += "The value is at one of the sensor limits."; break;
                case StatusCodes.UncertainEngineeringUnitsExceeded: result += "The value is outside of the range of values defined for this parameter."; break;
                case StatusCodes.UncertainSubNormal: result += "The value is derived from multiple sources and has less than the required number of Good sources."; break;
                // GoodLocalOverride is a Good code even though the value did not come from its
                // normal source, so callers that test only severity will treat it as a success.
                case StatusCodes.GoodLocalOverride: result += "The value has been overridden."; break;
                // Alarms and conditions method results: refresh, enable and disable,
                // acknowledgment, confirmation, dialog responses and shelving. Each "already"
                // state has its own code, so a repeated request is reported as redundant rather
                // than as a general failure.
                case StatusCodes.BadRefreshInProgress: result += "This Condition refresh failed, a Condition refresh operation is already in progress."; break;
                case StatusCodes.BadConditionAlreadyDisabled: result += "This condition has already been disabled."; break;
                case StatusCodes.BadConditionAlreadyEnabled: result += "This condition has already been enabled."; break;
                case StatusCodes.BadConditionDisabled: result += "Property not available, this condition is disabled."; break;
                case StatusCodes.BadEventIdUnknown: result += "The specified event id is not recognized."; break;
                case StatusCodes.BadEventNotAcknowledgeable: result += "The event cannot be acknowledged."; break;
                case StatusCodes.BadDialogNotActive: result += "The dialog condition is not active."; break;
                case StatusCodes.BadDialogResponseInvalid: result += "The response is not valid for the dialog."; break;
                case StatusCodes.BadConditionBranchAlreadyAcked: result += "The condition branch has already been acknowledged."; break;
                case StatusCodes.BadConditionBranchAlreadyConfirmed: result += "The condition branch has already been confirmed."; break;
                case StatusCodes.BadConditionAlreadyShelved: result += "The condition has already been shelved."; break;
                case StatusCodes.BadConditionNotShelved: result += "The condition is not currently shelved."; break;
                case StatusCodes.BadShelvingTimeOutOfRange: result += "The shelving time not within an acceptable range."; break;
                // Historical access results from here on. Missing data, missing bounds, lost or
                // unavailable data, and insert or update conflicts are separate Bad codes, so a
                // failed history call shows whether the data never existed or is only out of reach
                // for now.
                case StatusCodes.BadNoData: result +=  "No data exists for the requested time range or event filter."; break;
                case StatusCodes.BadBoundNotFound: result += "No data found to provide upper or lower bound value."; break;
                case StatusCodes.BadBoundNotSupported: result += "The server cannot retrieve a bound for the variable."; break;
                case StatusCodes.BadDataLost: result += "Data is missing due to collection started/stopped/lost."; break;
                case StatusCodes.BadDataUnavailable: result +=  "Expected data is unavailable for the requested time range due to an un-mounted volume, an off-line archive or tape, or similar reason for temporary unavailability."; break;
                case StatusCodes.BadEntryExists: result += "The data or event was not successfully inserted because a matching entry exists."; break;
                case StatusCodes.BadNoEntryExists: result += "The data or event was not successfully updated because no matching entry exists."; break;
                // The timestamp-format case. A history request for a timestamp kind the server
                // does not keep fails with this code rather than returning data with a different
                // timestamp.
                case StatusCodes.BadTimestampNotSupported: result +=  "The client requested history using a timestamp format the server does not support (i.e requested ServerTimestamp when server only supports SourceTimestamp)."; break;
                // Successful history edits. Insert and replace are separate Good codes, so a
                // caller can tell whether an entry was new or overwrote an existing one.
                case StatusCodes.GoodEntryInserted: result += "The data or event was successfully inserted into the historical database."; break;
                case StatusCodes.GoodEntryReplaced: result +=  "The data or event field was successfully replaced in the historical database."; break;
                case StatusCodes.UncertainDataSubNormal: result +=  "The value is derived from multiple values and has less than the required number of Good values."; break;
                // GoodNoData has the same wording as BadNoData above. Anything that must tell a
                // successful empty read from a failed one has to check the code's severity, not
                // compare the messages.
                case StatusCodes.GoodNoData: result +=  "No data exists for the requested time range or event filter."; break;
                case StatusCodes.GoodMoreData: result +=  "The data or event field was successfully replaced in the historical database."; break;
                // Aggregate processing results: a count mismatch between aggregates and node ids,
                // unsupported aggregates, invalid inputs and a rejected configuration, each with
                // its own label.
                case StatusCodes.BadAggregateListMismatch: result +=  "The requested number of Aggregates does not match the requested number of NodeIds."; break;
                case StatusCodes.BadAggregateNotSupported: result +=  "The requested Aggregate is not support by the server."; break;
                case StatusCodes.BadAggregateInvalidInputs: result += "The aggregate value could not be derived due to invalid data inputs."; break;
                case StatusCodes.BadAggregateConfigurationRejected: result +=  "The aggregate configuration is not valid for specified node."; break;
                // Request acceptance outcomes. GoodDataIgnored is a success in which some fields
                // were not used, while BadRequestNotAllowed is an outright rejection by the
                // server's criteria.
                case StatusCodes.GoodDataIgnored: result +=  "The request pecifies fields which are not valid for the EventType or cannot be saved by the historian."; break;
                case StatusCodes.BadRequestNotAllowed: result +=  "The request was rejected by the server because it did not meet the criteria set by the server."; break;
                case StatusCodes.GoodEdited: result += "The value does not come from the real source and has been edited by the server."; break;
                case StatusCodes.GoodPostActionFailed: result +=  "There was an error in execution of these post-actions."; break;
                // Dominant and dependent value changes, each in Good, Uncertain and Bad forms. The
                // severity of these related codes shows how trustworthy the current value is while
                // the change is not yet applied to the device.
                case StatusCodes.UncertainDominantValueChanged: result +=  "The related EngineeringUnit has been changed but the Variable Value is still provided based on the previous unit."; break;
                case StatusCodes.GoodDependentValueChanged: result +=  "A dependent value has been changed but the change has not been applied to the device."; break;
                case StatusCodes.BadDominantValueChanged: result +=  "The related EngineeringUnit has been changed but this change has not been applied to the device. The Variable Value is still dependent on the previous unit but its status is currently Bad."; break;
                case StatusCodes.UncertainDependentValueChanged: result +=  "A dependent value has been changed but the change has not been applied to the device. The quality of the dominant variable is uncertain."; break;
                case StatusCodes.BadDependentValueChanged: result +=  "A dependent value has been changed but the change has not been applied to the device. The quality of the dominant variable is Bad."; break;
                // Informational Good codes for events, shutdown, retry and non-critical timeouts.
                // GoodCallAgain means the caller must repeat the operation, so it is a success
                // code that still requires further action.
                case StatusCodes.GoodCommunicationEvent: result +=  "The communication layer has raised an event."; break;
                case StatusCodes.GoodShutdownEvent: result +=  "The system is shutting down."; break;
                case StatusCodes.GoodCallAgain: result +=  "The operation is not finished and needs to be called again."; break;
                case StatusCodes.GoodNonCriticalTimeout: result +=  "A non-critical timeout occurred."; break;
                // Connection and stream-level errors. The stream cases separate end of stream,
                // nothing available yet on a non-blocking stream, and an operation that would
                // block, so a non-blocking reader can tell "wait and retry" from "stop".
                case StatusCodes.BadInvalidArgument: result +=  "One or more arguments are invalid."; break;
                case StatusCodes.BadConnectionRejected: result +=  "Could not establish a network connection to remote server."; break;
                case StatusCodes.BadDisconnect: result += "The server has disconnected from the client."; break;
                case StatusCodes.BadConnectionClosed: result +=  "The network connection has been closed."; break;
                case StatusCodes.BadInvalidState: result +=  "The operation cannot be completed because the object is closed, uninitialized or in some other invalid state."; break;
                case StatusCodes.BadEndOfStream: result +=  "Cannot move beyond end of the stream."; break;
                case StatusCodes.BadNoDataAvailable: result +=  "No data is currently available for reading from a non-blocking stream."; break;
                // Asynchronous operation states. Still waiting for a response and abandoned by the
                // caller are different codes, so the message shows whether the work might still
                // finish.
                case StatusCodes.BadWaitingForResponse: result += "The asynchronous operation is waiting for a response."; break;
                case StatusCodes.BadOperationAbandoned: result += "The asynchronous operation was abandoned by the caller."; break;
                case StatusCodes.BadExpectedStreamToBlock: result += "The stream did not return all data requested (possibly because it is a non-blocking stream)."; break;
                case StatusCodes.BadWouldBlock: result += "Non blocking behaviour is required and the operation would block."; break;
                case StatusCodes.BadSyntaxError: result += "A value had an invalid syntax."; break;
                case StatusCodes.BadMaxConnectionsReached: result += "The operation could not be finished because all available connections are in use."; break;
                // Every code without a label, including StatusCodes.Good, generic Uncertain codes
                // and any code carrying extra flag bits, ends here and leaves the result empty.
                default: break;

            }
            // Returns either exactly one message or an empty string, never a concatenation,
            // because each case appends once and breaks before another could run.
            return result;
        }

    }

}
