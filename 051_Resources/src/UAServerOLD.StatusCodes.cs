/*
 * Turns an OPC UA status code into a fixed English sentence, so that a numeric result can be shown
 * or logged as readable text. The one method switches on the full 32-bit Code of the given status
 * and returns the literal of the single matching case, or an empty string when no case matches. It
 * reads and writes no fields, and its only input is statusCode.Code. Calls are therefore
 * independent of each other and need no set order. Good and Uncertain codes get a sentence just as
 * Bad codes do.
 */
using opcOld = Opc.Uaold;

namespace Resources
{
    /// <summary>
    /// Defines the <see cref="UAServerOLD" />.
    /// </summary>
    public partial class UAServerOLD
    {
        /// <summary>
        /// Compares statusCode.Code exactly against the case constants, with no masking first.
        /// Every constant has its low 16 bits at zero, and OPC UA uses those bits for info flags,
        /// so a code that carries any flag matches no case. For example, 0x80340000 returns the
        /// unknown-node sentence, but 0x80340400 has the same sub-code with one low bit set,
        /// reaches default and returns an empty string. The method is internal and static, so it
        /// needs no instance and can be called only from the same assembly.
        /// </summary>
        internal static string GetStatusCodeMessage(opcOld.StatusCode statusCode)
        {
            // AttributeID holds the message, whatever its name suggests. It starts empty, and the
            // matched section appends one literal with +=. Only one switch section runs per call,
            // so the result is that literal alone, or the untouched empty start value when default
            // runs.
            string AttributeID = "";
            // The top two bits of Code give the OPC UA severity: binary 10 for Bad, 01 for
            // Uncertain and 00 for Good. Bits 16 to 29 hold the sub-code. A high byte of 0x80 or
            // 0x81 therefore marks Bad, 0x40 marks Uncertain and 0x00 marks Good. The order of the
            // cases plays no part in matching, and the compiler rejects a constant listed twice,
            // so a new code can go anywhere as long as its value is not already present.
            switch (statusCode.Code)
            {
                // Opens the Bad family. In 0x80010000 the top bits are 10 and the sub-code is
                // 0x8001 & 0x3FFF = 0x001. The cases through 0x80080000 step the sub-code by one
                // each and cover general runtime failures.
                case 0x80010000:
                    {
                        // The braces around each section only open a scope; no section declares a
                        // local of its own.
                        AttributeID += "An unexpected error occurred.";
                        // C# does not let a non-empty switch section fall through into the next
                        // one, so every section ends in break and control goes straight to the
                        // return at the end.
                        break;
                    }
                case 0x80020000:
                    {
                        AttributeID += "An internal error occurred as a result of a programming or configuration error.";
                        break;
                    }
                case 0x80030000:
                    {
                        AttributeID += "Not enough memory to complete the operation.";
                        break;
                    }
                case 0x80040000:
                    {
                        AttributeID += "An operating system resource is not available.";
                        break;
                    }
                case 0x80050000:
                    {
                        AttributeID += "A low level communication error occurred.";
                        break;
                    }
                case 0x80060000:
                    {
                        AttributeID += "Encoding halted because of invalid data in the objects being serialized.";
                        break;
                    }
                // Pairs with the case just above. Sub-codes 0x006 and 0x007 sit side by side: the
                // first covers serialising outgoing objects, the second parsing an incoming
                // stream.
                case 0x80070000:
                    {
                        AttributeID += "Decoding halted because of invalid data in the stream.";
                        break;
                    }
                // Sub-code 0x008 is the general stack-limit text. The two size-limit cases that
                // follow are narrower request and response forms of it.
                case 0x80080000:
                    {
                        AttributeID += "The message encoding/decoding limits imposed by the stack have been exceeded.";
                        break;
                    }
                // 0x80B80000 and 0x80B90000 are listed here, beside the general limit code, even
                // though their values come much later. Their position only helps reading, since
                // each constant is matched exactly wherever it stands.
                case 0x80B80000:
                    {
                        AttributeID += "The request message size exceeds limits set by the server.";
                        break;
                    }
                // Mirrors the case above: sub-code 0x0B8 is the limit on what the server accepts,
                // and 0x0B9 the limit on what the client accepts.
                case 0x80B90000:
                    {
                        AttributeID += "The response message size exceeds limits set by the client.";
                        break;
                    }
                // The numeric run picks up again at sub-code 0x009 after the two size-limit codes.
                // From here to 0x80100000 the cases again step by one.
                case 0x80090000:
                    {
                        AttributeID += "An unrecognized response was received from the server.";
                        break;
                    }
                // 0x800A0000 is a general timeout. A separate request-processing timeout,
                // 0x80850000, appears further down with its own text.
                case 0x800A0000:
                    {
                        AttributeID += "The operation timed out.";
                        break;
                    }
                case 0x800B0000:
                    {
                        AttributeID += "The server does not support the requested service.";
                        break;
                    }
                // Cases 0x800C0000 to 0x800E0000 describe states in which the service cannot run
                // at all (shutdown, no connection, server stopped), rather than a fault in the
                // request itself.
                case 0x800C0000:
                    {
                        AttributeID += "The operation was cancelled because the application is shutting down.";
                        break;
                    }
                case 0x800D0000:
                    {
                        AttributeID += "The operation could not complete because the client is not connected to the server.";
                        break;
                    }
                case 0x800E0000:
                    {
                        AttributeID += "The server has stopped and cannot process any requests.";
                        break;
                    }
                // Sub-code 0x00F covers a request whose operation list is empty. The next case
                // covers the opposite bound, a list longer than allowed.
                case 0x800F0000:
                    {
                        AttributeID += "There was nothing to do because the client passed a list of operations with no elements.";
                        break;
                    }
                case 0x80100000:
                    {
                        AttributeID += "The request could not be processed because it specified too many operations.";
                        break;
                    }
                // 0x80DB0000 is a much later sub-code, 0x0DB, placed next to the general
                // too-many-operations case. It is the per-subscription form of that limit.
                case 0x80DB0000:
                    {
                        AttributeID += "The request could not be processed because there are too many monitored items in the subscription.";
                        break;
                    }
                // Sub-code 0x011 covers an extension object whose data type id is unknown, as
                // distinct from the general decoding failure at 0x80070000.
                case 0x80110000:
                    {
                        AttributeID +=
                            "The extension object cannot be (de)serialized because the data type id is not recognized.";
                        break;
                    }
                // Starts the certificate checks, sub-codes 0x012 through 0x01E in steps of one.
                // Most concerns appear twice: once for the certificate itself and once for an
                // issuer in its chain.
                case 0x80120000:
                    {
                        AttributeID += "The certificate provided as a parameter is not valid.";
                        break;
                    }
                case 0x80130000:
                    {
                        AttributeID += "An error occurred verifying security.";
                        break;
                    }
                // 0x80140000 and 0x80150000 split the validity-period failure between the
                // certificate and its issuer, following the certificate-then-issuer pattern of
                // this group.
                case 0x80140000:
                    {
                        AttributeID += "The certificate has expired or is not yet valid.";
                        break;
                    }
                case 0x80150000:
                    {
                        AttributeID += "An issuer certificate has expired or is not yet valid.";
                        break;
                    }
                // Sub-codes 0x016 and 0x017 compare fields inside the certificate with data from
                // the connection (host name, application URI). They do not test validity or trust.
                case 0x80160000:
                    {
                        AttributeID += "The HostName used to connect to a server does not match a HostName in the certificate.";
                        break;
                    }
                case 0x80170000:
                    {
                        AttributeID +=
                            "The URI specified in the ApplicationDescription does not match the URI in the certificate.";
                        break;
                    }
                // 0x80180000 and 0x80190000 again pair certificate with issuer, this time for a
                // use the certificate does not permit.
                case 0x80180000:
                    {
                        AttributeID += "The certificate may not be used for the requested operation.";
                        break;
                    }
                case 0x80190000:
                    {
                        AttributeID += "The issuer certificate may not be used for the requested operation.";
                        break;
                    }
                // The trust failure, 0x01A, is kept apart from the revocation cases that follow.
                // Those cover both revoked certificates and certificates whose revocation status
                // could not be checked.
                case 0x801A0000:
                    {
                        AttributeID += "The certificate is not trusted.";
                        break;
                    }
                // 0x801B0000 and 0x801C0000 report that revocation could not be determined.
                // 0x801D0000 and 0x801E0000 report that it was determined and the certificate is
                // revoked. Each pair again splits certificate from issuer.
                case 0x801B0000:
                    {
                        AttributeID +=
                            "It was not possible to determine if the certificate has been revoked.";
                        break;
                    }
                case 0x801C0000:
                    {
                        AttributeID +=
                            "It was not possible to determine if the issuer certificate has been revoked.";
                        break;
                    }
                case 0x801D0000:
                    {
                        AttributeID += "The certificate has been revoked.";
                        break;
                    }
                case 0x801E0000:
                    {
                        AttributeID += "The issuer certificate has been revoked.";
                        break;
                    }
                // 0x810D0000 has high byte 0x81, binary 1000 0001, so its top two bits are still
                // 10 and it is Bad. Its sub-code is 0x810D & 0x3FFF = 0x10D, far past the 0x01E of
                // the certificate cases around it.
                case 0x810D0000:
                    {
                        AttributeID += "The certificate chain is incomplete.";
                        break;
                    }
                // Access and identity cases, sub-codes 0x01F to 0x021: a missing permission, an
                // identity token that is not valid, and a valid token that the server rejects.
                case 0x801F0000:
                    {
                        AttributeID += "User does not have permission to perform the requested operation.";
                        break;
                    }
                case 0x80200000:
                    {
                        AttributeID += "The user identity token is not valid.";
                        break;
                    }
                case 0x80210000:
                    {
                        AttributeID +=
                            "The user identity token is valid but the server has rejected it.";
                        break;
                    }
                // Sub-codes 0x022 to 0x024 check the secure channel, the request timestamp and the
                // nonce, that is, properties of the request envelope rather than of the user.
                case 0x80220000:
                    {
                        AttributeID += "The specified secure channel is no longer valid.";
                        break;
                    }
                case 0x80230000:
                    {
                        AttributeID += "The timestamp is outside the range allowed by the server.";
                        break;
                    }
                case 0x80240000:
                    {
                        AttributeID +=
                            "The nonce does appear to be not a random value or it is not the correct length.";
                        break;
                    }
                // Session-state cases, sub-codes 0x025 to 0x027: an unknown session id, a session
                // the client closed, and a session used before ActivateSession.
                case 0x80250000:
                    {
                        AttributeID += "The session id is not valid.";
                        break;
                    }
                case 0x80260000:
                    {
                        AttributeID += "The session was closed by the client.";
                        break;
                    }
                case 0x80270000:
                    {
                        AttributeID +=
                            "The session cannot be used because ActivateSession has not been called.";
                        break;
                    }
                // Subscription id check. Limits and publish states for subscriptions come later,
                // starting at 0x80770000.
                case 0x80280000:
                    {
                        AttributeID += "The subscription id is not valid.";
                        break;
                    }
                // Sub-codes 0x02A and 0x02B validate the request header and the
                // timestamps-to-return parameter. Client cancellation follows at 0x02C.
                case 0x802A0000:
                    {
                        AttributeID += "The header for the request is missing or invalid.";
                        break;
                    }
                case 0x802B0000:
                    {
                        AttributeID += "The timestamps to return parameter is invalid.";
                        break;
                    }
                // A separate code further down, 0x805A0000, carries the Cancel-service wording.
                // Both codes describe client cancellation but stay distinct values with distinct
                // texts.
                case 0x802C0000:
                    {
                        AttributeID += "The request was cancelled by the client.";
                        break;
                    }
                // 0x80E50000, sub-code 0x0E5, is a late value inserted here. Its position has no
                // effect on matching.
                case 0x80E50000:
                    {
                        AttributeID += "Too many arguments were provided.";
                        break;
                    }
                // The license cases 0x810E0000 to 0x81100000 share the 0x81 high byte with the
                // incomplete-chain code above. They are Bad for the same reason: their top two
                // bits are 10.
                case 0x810E0000:
                    {
                        AttributeID += "The server requires a license to operate in general or to perform a service or operation, but existing license is expired.";
                        break;
                    }
                case 0x810F0000:
                    {
                        AttributeID += "The server has limits on number of allowed operations / objects, based on installed licenses, and these limits where exceeded.";
                        break;
                    }
                case 0x81100000:
                    {
                        AttributeID += "The server does not have a license which is required to operate in general or to perform a service or operation.";
                        break;
                    }
                // First Good codes, high byte 0x00. They still return a non-empty sentence, so a
                // non-empty result does not by itself mean failure; severity has to be read from
                // the code, as set out at the switch.
                case 0x002D0000:
                    {
                        AttributeID += "The subscription was transferred to another session.";
                        break;
                    }
                case 0x002E0000:
                    {
                        AttributeID += "The processing will complete asynchronously.";
                        break;
                    }
                case 0x002F0000:
                    {
                        AttributeID += "Sampling has slowed down due to resource limitations.";
                        break;
                    }
                // Sub-code 0x030 reports a write that succeeded with an adjusted value. Being
                // Good, it comes back with text just as an error would.
                case 0x00300000:
                    {
                        AttributeID += "The value written was accepted but was clamped.";
                        break;
                    }
                // Back to Bad at 0x80310000. From here the sub-codes climb by one through the
                // address-space, attribute, filter and node-management checks up to 0x80720000,
                // with several later sub-codes placed beside the cases they relate to.
                case 0x80310000:
                    {
                        AttributeID += "Communication with the data source is defined, but not established, and there is no last known value available.";
                        break;
                    }
                // 0x80310000 and 0x80320000 both describe a data source that has not yet delivered
                // a value. The first adds that no last known value exists; the second that the
                // server is still waiting.
                case 0x80320000:
                    {
                        AttributeID += "Waiting for the server to obtain values from the underlying data source.";
                        break;
                    }
                // Node id checks: 0x033 is a malformed id, and 0x034 is a well-formed id that
                // names no node in the address space.
                case 0x80330000:
                    {
                        AttributeID += "The syntax of the node id is not valid.";
                        break;
                    }
                case 0x80340000:
                    {
                        AttributeID += "The node id refers to a node that does not exist in the server address space.";
                        break;
                    }
                // Sub-codes 0x035 to 0x037 cover attribute and index-range problems. An index
                // range can fail on syntax, or be well formed yet select no data.
                case 0x80350000:
                    {
                        AttributeID += "The attribute is not supported for the specified Node.";
                        break;
                    }
                case 0x80360000:
                    {
                        AttributeID += "The syntax of the index range parameter is invalid.";
                        break;
                    }
                case 0x80370000:
                    {
                        AttributeID += "No data exists within the range of indexes specified.";
                        break;
                    }
                // Sub-codes 0x038 and 0x039 separate an encoding that is invalid in itself from a
                // valid encoding that the node does not offer.
                case 0x80380000:
                    {
                        AttributeID += "The data encoding is invalid.";
                        break;
                    }
                case 0x80390000:
                    {
                        AttributeID +=
                            "The server does not support the requested data encoding for the node.";
                        break;
                    }
                // Access-level cases: 0x03A blocks reading and subscribing, and 0x03B blocks
                // writing, so read and write refusals arrive as separate codes.
                case 0x803A0000:
                    {
                        AttributeID += "The access level does not allow reading or subscribing to the Node.";
                        break;
                    }
                case 0x803B0000:
                    {
                        AttributeID += "The access level does not allow writing to the Node.";
                        break;
                    }
                // Sub-codes 0x03C to 0x040 are general-purpose outcomes not tied to one service:
                // out of range, unsupported, not found, deleted, not implemented.
                case 0x803C0000:
                    {
                        AttributeID += "The value was out of range.";
                        break;
                    }
                case 0x803D0000:
                    {
                        AttributeID += "The requested operation is not supported.";
                        break;
                    }
                case 0x803E0000:
                    {
                        AttributeID +=
                            "A requested item was not found or a search operation ended without success.";
                        break;
                    }
                case 0x803F0000:
                    {
                        AttributeID += "The object cannot be used because it has been deleted.";
                        break;
                    }
                case 0x80400000:
                    {
                        AttributeID += "Requested operation is not implemented.";
                        break;
                    }
                // Monitored-item cases, sub-codes 0x041 to 0x045: monitoring mode, item id, filter
                // validity, filter support, and a filter combined with an attribute it cannot
                // apply to.
                case 0x80410000:
                    {
                        AttributeID += "The monitoring mode is invalid.";
                        break;
                    }
                case 0x80420000:
                    {
                        AttributeID +=
                            "The monitoring item id does not refer to a valid monitored item.";
                        break;
                    }
                case 0x80430000:
                    {
                        AttributeID += "The monitored item filter parameter is not valid.";
                        break;
                    }
                case 0x80440000:
                    {
                        AttributeID += "The server does not support the requested monitored item filter.";
                        break;
                    }
                case 0x80450000:
                    {
                        AttributeID += "A monitoring filter cannot be used in combination with the attribute specified.";
                        break;
                    }
                // 0x80460000 is a general missing-parameter case. It comes before the event and
                // content filter checks at 0x047 and 0x048.
                case 0x80460000:
                    {
                        AttributeID += "A mandatory structured parameter was missing or null.";
                        break;
                    }
                case 0x80470000:
                    {
                        AttributeID += "The event filter is not valid.";
                        break;
                    }
                case 0x80480000:
                    {
                        AttributeID += "The content filter is not valid.";
                        break;
                    }
                // The filter operator codes 0x80C10000 to 0x80C30000 are later sub-codes grouped
                // with the content filter case they narrow down: an unknown operator, an
                // unsupported operator, and too few operands.
                case 0x80C10000:
                    {
                        AttributeID += "An unregognized operator was provided in a filter.";
                        break;
                    }
                case 0x80C20000:
                    {
                        AttributeID += "A valid operator was provided, but the server does not provide support for this filter operator.";
                        break;
                    }
                case 0x80C30000:
                    {
                        AttributeID += "The number of operands provided for the filter operator was less then expected for the operand provided.";
                        break;
                    }
                // 0x80490000 goes back to the original numbering. 0x80C40000 and 0x80C50000 after
                // it narrow operand problems down to element and literal operands.
                case 0x80490000:
                    {
                        AttributeID += "The operand used in a content filter is not valid.";
                        break;
                    }
                case 0x80C40000:
                    {
                        AttributeID +=
                            "The referenced element is not a valid element in the content filter.";
                        break;
                    }
                case 0x80C50000:
                    {
                        AttributeID += "The referenced literal is not a valid value.";
                        break;
                    }
                // Continuation-point cases, sub-codes 0x04A to 0x04C, concern continuation points
                // handed out to the client between calls.
                case 0x804A0000:
                    {
                        AttributeID +=
                            "The continuation point provide is longer valid.";
                        break;
                    }
                case 0x804B0000:
                    {
                        AttributeID +=
                            "The operation could not be processed because all continuation points have been allocated.";
                        break;
                    }
                case 0x804C0000:
                    {
                        AttributeID +=
                            "The operation could not be processed because all continuation points have been allocated.";
                        break;
                    }
                // Browse cases 0x04D and 0x04E: an invalid browse direction, and a node outside
                // the requested view.
                case 0x804D0000:
                    {
                        AttributeID += "The browse direction is not valid.";
                        break;
                    }
                case 0x804E0000:
                    {
                        AttributeID += "The node is not part of the view.";
                        break;
                    }
                // Server-registration fields, sub-codes 0x04F to 0x052: server URI, server name,
                // discovery URL and semaphore file, each with its own code.
                case 0x804F0000:
                    {
                        AttributeID += "The ServerUri is not a valid URI.";
                        break;
                    }
                case 0x80500000:
                    {
                        AttributeID += "No ServerName was specified.";
                        break;
                    }
                case 0x80510000:
                    {
                        AttributeID += "No DiscoveryUrl was specified.";
                        break;
                    }
                case 0x80520000:
                    {
                        AttributeID += "The semaphore file specified by the client is not valid.";
                        break;
                    }
                // Security negotiation, sub-codes 0x053 to 0x059: token request type, security
                // mode and policy, the session limit, and three checks on signatures and software
                // certificates from the client.
                case 0x80530000:
                    {
                        AttributeID += "The security token request type is not valid.";
                        break;
                    }
                case 0x80540000:
                    {
                        AttributeID += "The security mode does not meet the requirements set by the server.";
                        break;
                    }
                case 0x80550000:
                    {
                        AttributeID += "The security policy does not meet the requirements set by the server.";
                        break;
                    }
                case 0x80560000:
                    {
                        AttributeID += "The server has reached its maximum number of sessions.";
                        break;
                    }
                case 0x80570000:
                    {
                        AttributeID += "The user token signature is missing or invalid.";
                        break;
                    }
                case 0x80580000:
                    {
                        AttributeID += "The signature generated with the client certificate is missing or invalid.";
                        break;
                    }
                case 0x80590000:
                    {
                        AttributeID +=
                            "The client did not provide at least one software certificate that is valid and meets the profile requirements for the server.";
                        break;
                    }
                // 0x80C60000, sub-code 0x0C6, is placed with the session-setup cases; it covers a
                // change of user identity on an existing session.
                case 0x80C60000:
                    {
                        AttributeID +=
                            "The server does not support changing the user identity assigned to the session.";
                        break;
                    }
                // 0x805A0000 continues the numbering after 0x80590000 and is the Cancel-service
                // counterpart of 0x802C0000 above.
                case 0x805A0000:
                    {
                        AttributeID +=
                            "The request was cancelled by the client with the Cancel service.";
                        break;
                    }
                // Node management starts at 0x805B0000 and runs by one to 0x80690000. It covers
                // the parent, reference constraints, requested node ids, node class, browse names,
                // attributes, type definition, source and target, reference rules and deletion.
                case 0x805B0000:
                    {
                        AttributeID +=
                            "The parent node id does not to refer to a valid node.";
                        break;
                    }
                case 0x805C0000:
                    {
                        AttributeID +=
                            "The reference could not be created because it violates constraints imposed by the data model.";
                        break;
                    }
                // 0x805D0000 and 0x805E0000 both reject a node id supplied by the client: the
                // first because it is invalid or not allowed, the second because another node
                // already holds it.
                case 0x805D0000:
                    {
                        AttributeID +=
                            "The requested node id was reject because it was either invalid or server does not allow node ids to be specified by the client.";
                        break;
                    }
                case 0x805E0000:
                    {
                        AttributeID +=
                            "The requested node id is already used by another node.";
                        break;
                    }
                case 0x805F0000:
                    {
                        AttributeID +=
                            "The node class is not valid.";
                        break;
                    }
                // Sub-codes 0x060 and 0x061 separate a browse name that is invalid in itself from
                // one that duplicates a sibling under the same parent relationship.
                case 0x80600000:
                    {
                        AttributeID +=
                            "The browse name is invalid.";
                        break;
                    }
                case 0x80610000:
                    {
                        AttributeID +=
                            "The browse name is not unique among nodes that share the same relationship with the parent.";
                        break;
                    }
                case 0x80620000:
                    {
                        AttributeID +=
                            "The node attributes are not valid for the node class.";
                        break;
                    }
                case 0x80630000:
                    {
                        AttributeID +=
                            "The type definition node id does not reference an appropriate type node.";
                        break;
                    }
                // The source and target checks at 0x064 and 0x065 mirror each other for the two
                // ends of a reference.
                case 0x80640000:
                    {
                        AttributeID +=
                            "The source node id does not reference a valid node.";
                        break;
                    }
                case 0x80650000:
                    {
                        AttributeID +=
                            "The target node id does not reference a valid node.";
                        break;
                    }
                case 0x80660000:
                    {
                        AttributeID +=
                            "The reference type between the nodes is already defined.";
                        break;
                    }
                case 0x80670000:
                    {
                        AttributeID +=
                            "The server does not allow this type of self reference on this node.";
                        break;
                    }
                case 0x80680000:
                    {
                        AttributeID +=
                            "The reference type is not valid for a reference to a remote server.";
                        break;
                    }
                case 0x80690000:
                    {
                        AttributeID +=
                            "The server will not allow the node to be deleted.";
                        break;
                    }
                // First Uncertain code. 0x40BC0000 has high byte 0x40, binary 0100 0000, so its
                // top bits are 01. It reports a delete that only partly succeeded rather than a
                // plain failure.
                case 0x40BC0000:
                    {
                        AttributeID +=
                            "The server was not able to delete all target references.";
                        break;
                    }
                // Server index and view cases. 0x80C90000 to 0x80CB0000 are later sub-codes
                // grouped with 0x806B0000 because they all concern view parameters: timestamp,
                // consistency and version.
                case 0x806A0000:
                    {
                        AttributeID +=
                            "The server index is not valid.";
                        break;
                    }
                case 0x806B0000:
                    {
                        AttributeID +=
                            "The view id does not refer to a valid view node.";
                        break;
                    }
                case 0x80C90000:
                    {
                        AttributeID +=
                            "The view timestamp is not available or not supported.";
                        break;
                    }
                case 0x80CA0000:
                    {
                        AttributeID +=
                            "The view parameters are not consistent with each other.";
                        break;
                    }
                case 0x80CB0000:
                    {
                        AttributeID +=
                            "The view version is not available or not supported.";
                        break;
                    }
                // 0x40C00000 (Uncertain, top bits 01) and 0x00BA0000 (Good, top bits 00) both
                // concern reference results that may be incomplete, at two different severities.
                case 0x40C00000:
                    {
                        AttributeID +=
                            "The list of references may not be complete because the underlying system is not available.";
                        break;
                    }
                case 0x00BA0000:
                    {
                        AttributeID +=
                            "The server should have followed a reference to a node in a remote server but did not. The result set may be incomplete.";
                        break;
                    }
                // 0x80C80000, sub-code 0x0C8, is a Bad code for a node id that does not name a
                // type definition.
                case 0x80C80000:
                    {
                        AttributeID +=
                            "The provided Nodeid was not a type definition nodeid.";
                        break;
                    }
                // 0x406C0000 is Uncertain: its top bits are 01 and its sub-code is 0x06C. It
                // concerns a relative path that leads into another server's address space.
                case 0x406C0000:
                    {
                        AttributeID +=
                            "One of the references to follow in the relative path references to a node in the address space in another server.";
                        break;
                    }
                // Query result cases, sub-codes 0x06D to 0x06F: too many matches, too costly to
                // compute, or no match at all.
                case 0x806D0000:
                    {
                        AttributeID +=
                            "The requested operation has too many matches to return.";
                        break;
                    }
                case 0x806E0000:
                    {
                        AttributeID +=
                            "The requested operation requires too many resources in the server.";
                        break;
                    }
                case 0x806F0000:
                    {
                        AttributeID +=
                            "The requested operation has no match to return.";
                        break;
                    }
                // Read and history-read parameters: max age at 0x070, then 0x80E60000 for a
                // channel that forbids the operation, followed by history details, unsupported
                // history operations, and 0x80BD0000 for the timestamps to return.
                case 0x80700000:
                    {
                        AttributeID +=
                            "The max age parameter is invalid.";
                        break;
                    }
                case 0x80E60000:
                    {
                        AttributeID +=
                            "The operation is not permitted over the current secure channel.";
                        break;
                    }
                case 0x80710000:
                    {
                        AttributeID +=
                            "The history details parameter is not valid.";
                        break;
                    }
                case 0x80720000:
                    {
                        AttributeID +=
                            "The server does not support the requested operation.";
                        break;
                    }
                case 0x80BD0000:
                    {
                        AttributeID +=
                            "The defined timestamp to return was invalid.";
                        break;
                    }
                // Write checks 0x073 and 0x074: the value, status and timestamp combination
                // supplied, and a value whose type differs from the attribute's.
                case 0x80730000:
                    {
                        AttributeID +=
                            "The server does not support writing the combination of value, status and timestamps provided.";
                        break;
                    }
                case 0x80740000:
                    {
                        AttributeID +=
                            "The value supplied for the attribute is not of the same type as the attribute's value.";
                        break;
                    }
                // Method call checks 0x075 and 0x076: a method id that does not belong to the
                // object, and missing input arguments.
                case 0x80750000:
                    {
                        AttributeID +=
                            "The method id does not refer to a method for the specified object.";
                        break;
                    }
                case 0x80760000:
                    {
                        AttributeID +=
                            "The client did not specify all of the input arguments for the method.";
                        break;
                    }
                // Subscription and publish limits, sub-codes 0x077 to 0x07C: the subscription cap,
                // the publish queue cap, no subscription, unknown or expired sequence data, and
                // missing client profiles.
                case 0x80770000:
                    {
                        AttributeID += "The server has reached its  maximum number of subscriptions.";
                        break;
                    }
                case 0x80780000:
                    {
                        AttributeID += "The server has reached the maximum number of queued publish requests.";
                        break;
                    }
                case 0x80790000:
                    {
                        AttributeID += "There is no subscription available for this session.";
                        break;
                    }
                case 0x807A0000:
                    {
                        AttributeID +=
                            "The sequence number is unknown to the server.";
                        break;
                    }
                case 0x807B0000:
                    {
                        AttributeID += "The requested notification message is no longer available.";
                        break;
                    }
                case 0x807C0000:
                    {
                        AttributeID +=
                            "The client of the current session does not support one or more Profiles that are necessary for the subscription.";
                        break;
                    }
                // 0x80BF0000 is a later sub-code, 0x0BF, placed at the end of the subscription
                // group.
                case 0x80BF0000:
                    {
                        AttributeID +=
                            "The sub-state machine is not currently active.";
                        break;
                    }
                // Transport and secure channel cases, sub-codes 0x07D to 0x088: server busy, bad
                // message type, unknown channel or token, oversize messages, resource shortage,
                // network and timeout failures, closed channels and sequence errors.
                case 0x807D0000:
                    {
                        AttributeID += "The server cannot process the request because it is too busy.";
                        break;
                    }
                case 0x807E0000:
                    {
                        AttributeID += "The type of the message specified in the header invalid.";
                        break;
                    }
                case 0x807F0000:
                    {
                        AttributeID += "The SecureChannelId and/or TokenId are not currently in use.";
                        break;
                    }
                case 0x80800000:
                    {
                        AttributeID += "The size of the message specified in the header is too large.";
                        break;
                    }
                case 0x80810000:
                    {
                        AttributeID += "There are not enough resources to process the request.";
                        break;
                    }
                case 0x80820000:
                    {
                        AttributeID += "An internal error occurred.";
                        break;
                    }
                case 0x80830000:
                    {
                        AttributeID += "The server does not recognize the QueryString specified.";
                        break;
                    }
                case 0x80840000:
                    {
                        AttributeID += "The request could not be sent because of a network interruption.";
                        break;
                    }
                case 0x80850000:
                    {
                        AttributeID += "Timeout occurred while processing the request.";
                        break;
                    }
                case 0x80860000:
                    {
                        AttributeID += "The secure channel has been closed.";
                        break;
                    }
                case 0x80870000:
                    {
                        AttributeID += "The token has expired or is not recognized.";
                        break;
                    }
                case 0x80880000:
                    {
                        AttributeID += "The sequence number is not valid.";
                        break;
                    }
                // 0x80BE0000 sits with the transport cases and reports incompatible protocol
                // versions between the two applications.
                case 0x80BE0000:
                    {
                        AttributeID += "The applications do not have compatible protocol versions.";
                        break;
                    }
                // Bad data-quality cases, sub-codes 0x089 to 0x08E. They describe why a value
                // itself is unusable (configuration, missing link, device, sensor, source out of
                // service, deadband filter), not why a request failed.
                case 0x80890000:
                    {
                        AttributeID += "There is a problem with the configuration that affects the usefulness of the value.";
                        break;
                    }
                case 0x808A0000:
                    {
                        AttributeID +=
    "The variable should receive its value from another variable, but has never been configured to do so.";
                        break;
                    }
                case 0x808B0000:
                    {
                        AttributeID +=
        "There has been a failure in the device/data source that generates the value that has affected the value.";
                        break;
                    }
                case 0x808C0000:
                    {
                        AttributeID +=
          "There has been a failure in the sensor from which the value is derived by the device/data source.";
                        break;
                    }
                case 0x808D0000:
                    {
                        AttributeID +=
    "The source of the data is not operational.";
                        break;
                    }
                case 0x808E0000:
                    {
                        AttributeID +=
    "The deadband filter is not valid.";
                        break;
                    }
                // Uncertain run from 0x408F0000 to 0x40950000, top bits 01 in each. A value is
                // present but its quality is in doubt, for example the last good value kept after
                // communication failed.
                case 0x408F0000:
                    {
                        AttributeID +=
    "Communication to the data source has failed. The variable value is the last value that had a good quality.";
                        break;
                    }
                case 0x40900000:
                    {
                        AttributeID +=
    "Whatever was updating this value has stopped doing so.";
                        break;
                    }
                case 0x40910000:
                    {
                        AttributeID +=
    "The value is an operational value that was manually overwritten.";
                        break;
                    }
                case 0x40920000:
                    {
                        AttributeID +=
    "The value is an initial value for a variable that normally receives its value from another variable.";
                        break;
                    }
                case 0x40930000:
                    {
                        AttributeID +=
    "The value is at one of the sensor limits.";
                        break;
                    }
                case 0x40940000:
                    {
                        AttributeID +=
       "The value is outside of the range of values defined for this parameter.";
                        break;
                    }
                case 0x40950000:
                    {
                        AttributeID +=
       "The value is derived from multiple sources and has less than the required number of Good sources.";
                        break;
                    }
                // 0x00960000 is Good (top bits 00) even though the value was overridden, so it
                // also yields text.
                case 0x00960000:
                    {
                        AttributeID +=
       "The value has been overridden.";
                        break;
                    }
                // Condition cases: 0x80970000 to 0x809A0000 cover refresh, disable,
                // disabled-property and unknown event id. The later sub-codes 0x80BB0000 and
                // 0x80CC0000 to 0x80D30000 are interleaved by topic.
                case 0x80970000:
                    {
                        AttributeID +=
       "This Condition refresh failed, a Condition refresh operation is already in progress.";
                        break;
                    }
                case 0x80980000:
                    {
                        AttributeID +=
       "This condition has already been disabled.";
                        break;
                    }
                // 0x80CC0000 is placed beside 0x80980000 as its enabled counterpart. The pair can
                // report the redundant request in either direction.
                case 0x80CC0000:
                    {
                        AttributeID +=
       "This condition has already been enabled.";
                        break;
                    }
                case 0x80990000:
                    {
                        AttributeID +=
       "Property not available, this condition is disabled.";
                        break;
                    }
                case 0x809A0000:
                    {
                        AttributeID +=
       "The specified event id is not recognized.";
                        break;
                    }
                // From here to 0x80D30000 the cases cover acknowledging events, dialog conditions,
                // confirming branches and shelving, each with its own sub-code.
                case 0x80BB0000:
                    {
                        AttributeID +=
       "The event cannot be acknowledged.";
                        break;
                    }
                case 0x80CD0000:
                    {
                        AttributeID +=
       "The dialog condition is not active.";
                        break;
                    }
                case 0x80CE0000:
                    {
                        AttributeID +=
       "The response is not valid for the dialog.";
                        break;
                    }
                case 0x80CF0000:
                    {
                        AttributeID +=
       "The condition branch has already been acknowledged.";
                        break;
                    }
                case 0x80D00000:
                    {
                        AttributeID +=
       "The condition branch has already been confirmed.";
                        break;
                    }
                case 0x80D10000:
                    {
                        AttributeID +=
       "The condition has already been shelved.";
                        break;
                    }
                case 0x80D20000:
                    {
                        AttributeID +=
       "The condition is not currently shelved.";
                        break;
                    }
                case 0x80D30000:
                    {
                        AttributeID +=
       "The shelving time not within an acceptable range.";
                        break;
                    }
                // History-read data cases: 0x809B0000 for no data in range, then 0x80D70000 and
                // 0x80D80000 for missing or unobtainable bound values.
                case 0x809B0000:
                    {
                        AttributeID +=
       "No data exists for the requested time range or event filter.";
                        break;
                    }
                case 0x80D70000:
                    {
                        AttributeID +=
       "No data found to provide upper or lower bound value.";
                        break;
                    }
                case 0x80D80000:
                    {
                        AttributeID +=
       "The server cannot retrieve a bound for the variable.";
                        break;
                    }
                // 0x809D0000 and 0x809E0000 distinguish data lost through gaps in collection from
                // data that exists but is temporarily unreachable.
                case 0x809D0000:
                    {
                        AttributeID +=
       "Data is missing due to collection started/stopped/lost.";
                        break;
                    }
                case 0x809E0000:
                    {
                        AttributeID +=
       "Expected data is unavailable for the requested time range due to an un-mounted volume, an off-line archive or tape, or similar reason for temporary unavailability.";
                        break;
                    }
                // History update cases 0x09F to 0x0A1: an insert that meets an existing entry, an
                // update that finds none, and an unsupported timestamp format.
                case 0x809F0000:
                    {
                        AttributeID +=
       "The data or event was not successfully inserted because a matching entry exists.";
                        break;
                    }
                case 0x80A00000:
                    {
                        AttributeID +=
       "The data or event was not successfully updated because no matching entry exists.";
                        break;
                    }
                case 0x80A10000:
                    {
                        AttributeID +=
       "The client requested history using a timestamp format the server does not support (i.e requested ServerTimestamp when server only supports SourceTimestamp).";
                        break;
                    }
                // Good historian confirmations, 0x00A20000 and 0x00A30000, both with high byte
                // 0x00. They report successful inserts and replacements, and they still return
                // text.
                case 0x00A20000:
                    {
                        AttributeID +=
       "The data or event was successfully inserted into the historical database.";
                        break;
                    }
                case 0x00A30000:
                    {
                        AttributeID +=
       "The data or event field was successfully replaced in the historical database.";
                        break;
                    }
                // 0x40A40000 is Uncertain (top bits 01) and concerns aggregated values that lack
                // enough Good inputs.
                case 0x40A40000:
                    {
                        AttributeID +=
       "The value is derived from multiple values and has less than the required number of Good values.";
                        break;
                    }
                // 0x00A50000 is the Good-severity form of the no-data condition reported as Bad by
                // 0x809B0000. The two values stay distinct cases.
                case 0x00A50000:
                    {
                        AttributeID +=
       "No data exists for the requested time range or event filter.";
                        break;
                    }
                // 0x00A60000 is another Good historian confirmation, again with high byte 0x00.
                case 0x00A60000:
                    {
                        AttributeID +=
       "The data or event field was successfully replaced in the historical database.";
                        break;
                    }
                // Aggregate cases: 0x80D40000 to 0x80D60000 cover mismatched counts, unsupported
                // aggregates and bad inputs, and 0x80DA0000 an aggregate configuration that does
                // not fit the node.
                case 0x80D40000:
                    {
                        AttributeID +=
       "The requested number of Aggregates does not match the requested number of NodeIds.";
                        break;
                    }
                case 0x80D50000:
                    {
                        AttributeID +=
                           "The requested Aggregate is not support by the server.";
                        break;
                    }
                case 0x80D60000:
                    {
                        AttributeID +=
      "The aggregate value could not be derived due to invalid data inputs.";
                        break;
                    }
                case 0x80DA0000:
                    {
                        AttributeID +=
      "The aggregate configuration is not valid for specified node.";
                        break;
                    }
                // 0x00D90000 has top bits 00 and so is Good, although its text describes fields
                // that are not valid or cannot be saved.
                case 0x00D90000:
                    {
                        AttributeID +=
      "The request pecifies fields which are not valid for the EventType or cannot be saved by the historian.";
                        break;
                    }
                // 0x80E40000, sub-code 0x0E4, is a Bad code for a request rejected by the server's
                // own criteria.
                case 0x80E40000:
                    {
                        AttributeID +=
      "The request was rejected by the server because it did not meet the criteria set by the server.";
                        break;
                    }
                // 0x00DC0000 and 0x00DD0000 are Good codes whose texts describe edited values and
                // failed post-actions; severity still comes only from the top bits.
                case 0x00DC0000:
                    {
                        AttributeID +=
      "The value does not come from the real source and has been edited by the server.";
                        break;
                    }
                case 0x00DD0000:
                    {
                        AttributeID +=
    "There was an error in execution of these post-actions.";
                        break;
                    }
                // Dependent-value and engineering-unit cases at three severities: 0x40DE0000 and
                // 0x40E20000 Uncertain, 0x00E00000 Good, 0x80E10000 and 0x80E30000 Bad. The high
                // byte alone separates them.
                case 0x40DE0000:
                    {
                        AttributeID +=
    "The related EngineeringUnit has been changed but the Variable Value is still provided based on the previous unit.";
                        break;
                    }
                case 0x00E00000:
                    {
                        AttributeID +=
    "A dependent value has been changed but the change has not been applied to the device.";
                        break;
                    }
                case 0x80E10000:
                    {
                        AttributeID +=
    "The related EngineeringUnit has been changed but this change has not been applied to the device. The Variable Value is still dependent on the previous unit but its status is currently Bad.";
                        break;
                    }
                case 0x40E20000:
                    {
                        AttributeID +=
    "A dependent value has been changed but the change has not been applied to the device. The quality of the dominant variable is uncertain.";
                        break;
                    }
                case 0x80E30000:
                    {
                        AttributeID +=
    "A dependent value has been changed but the change has not been applied to the device. The quality of the dominant variable is Bad.";
                        break;
                    }
                // Good informational codes 0x00A70000 to 0x00AA0000: a communication event,
                // shutdown, an operation that must be called again, and a non-critical timeout.
                case 0x00A70000:
                    {
                        AttributeID +=
    "The communication layer has raised an event.";
                        break;
                    }
                case 0x00A80000:
                    {
                        AttributeID +=
    "The system is shutting down.";
                        break;
                    }
                case 0x00A90000:
                    {
                        AttributeID +=
"The operation is not finished and needs to be called again.";
                        break;
                    }
                case 0x00AA0000:
                    {
                        AttributeID +=
    "A non-critical timeout occurred.";
                        break;
                    }
                // Bad local stack cases from 0x80AB0000 to 0x80B70000: invalid arguments,
                // connection failures, disconnection, closed connections, invalid object state,
                // and the stream, asynchronous-wait and syntax cases below.
                case 0x80AB0000:
                    {
                        AttributeID +=
    "One or more arguments are invalid.";
                        break;
                    }
                case 0x80AC0000:
                    {
                        AttributeID +=
    "Could not establish a network connection to remote server.";
                        break;
                    }
                case 0x80AD0000:
                    {
                        AttributeID +=
                       "The server has disconnected from the client.";
                        break;
                    }
                case 0x80AE0000:
                    {
                        AttributeID +=
    "The network connection has been closed.";
                        break;
                    }
                case 0x80AF0000:
                    {
                        AttributeID +=
    "The operation cannot be completed because the object is closed, uninitialized or in some other invalid state.";
                        break;
                    }
                // Stream cases 0x80B00000, 0x80B10000, 0x80B40000 and 0x80B50000 cover reading
                // past the end, no data yet on a non-blocking stream, short reads, and an
                // operation that would block.
                case 0x80B00000:
                    {
                        AttributeID +=
    "Cannot move beyond end of the stream.";
                        break;
                    }
                case 0x80B10000:
                    {
                        AttributeID +=
    "No data is currently available for reading from a non-blocking stream.";
                        break;
                    }
                // 0x80B20000 and 0x80B30000 describe an asynchronous operation still waiting for a
                // response and one given up by the caller.
                case 0x80B20000:
                    {
                        AttributeID +=
    "The asynchronous operation is waiting for a response.";
                        break;
                    }
                case 0x80B30000:
                    {
                        AttributeID +=
    "The asynchronous operation was abandoned by the caller.";
                        break;
                    }
                case 0x80B40000:
                    {
                        AttributeID +=
    "The stream did not return all data requested (possibly because it is a non-blocking stream).";
                        break;
                    }
                case 0x80B50000:
                    {
                        AttributeID +=
    "Non blocking behaviour is required and the operation would block.";
                        break;
                    }
                case 0x80B60000:
                    {
                        AttributeID +=
    "A value had an invalid syntax.";
                        break;
                    }
                case 0x80B70000:
                    {
                        AttributeID +=
    "The operation could not be finished because all available connections are in use.";
                        break;
                    }
                // Every other value lands here, including 0x00000000 and any listed sub-code that
                // carries low info bits. AttributeID is left as it started; nothing is thrown or
                // logged.
                default:
                    {
                        break;
                    }
            }
            // Returns AttributeID, which starts as a string literal and only ever has literals
            // appended, so the result is never null.
            return AttributeID;
        }
    }
}
