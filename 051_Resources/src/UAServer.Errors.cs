/*
 * Turns an exception raised while working with an OPC UA server into a user-facing ResourceInfo
 * message that states a problem, a cause and a suggested action. CheckException picks an error
 * code and switches on it. The code is the ServerCode of an ExpertException, or else the status
 * code of the innermost ServiceResultException, or else that exception's HRESULT. Codes it does
 * not list go to GetUAStatusCodeDescription. That method either fills the description and returns
 * false, so CheckException queues the message and may send it, or hands off to base.CheckException
 * and returns true. Several branches probe the server's port and ping its computer to tell a
 * stopped server from a network or firewall problem.
 */
using System;
using System.Configuration;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua;
using Opc.Ua.Client;
using System.Diagnostics;
using System.Threading.Tasks;
using Resources;
using Debugging;
using System.Net.Sockets;
using Resources.InterProcess_Resources;
using AggregateFilter = Opc.Ua.AggregateFilter;

namespace Resources
{
    /// <summary>
    /// OPC UA Server
    /// </summary>
    public partial class UAServer : EServer, IXmlSerializable, IHistorical, IAlarmsConditions
    {
        /// <summary>
        /// Checks the exception.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <param name="bSendMessage"></param>
        /// <returns></returns>
        public override string CheckException(Exception e, bool bSendMessage)
        {
            // Local alias for this instance; later branches read Url through it to find the port.
            UAServer thisServer = this;
            // The message starts at Error level with this class's name as its source; each branch
            // below only fills ErrorCode and Description.
            ResourceInfo message = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName)
            {
                Source = GetType().Name,
                MessageLevel = Resources.ResourceInfo.Level.Error
            };
            // The log entry is written before the null check, so a null exception is still logged.
            // Environment.StackTrace is the stack of the current call, not the stack where e was
            // thrown.
            LogTrace.WriteError("Caught exception, and currently in UASserver CheckException method. Server: " + UserFriendlyName +
                                ". Computer: " + Computer.UserFriendlyName + ". Exception : " + Environment.NewLine +
                                Environment.NewLine + e?.Message + Environment.StackTrace);
            // A null exception yields an empty string and nothing is queued or sent.
            if (e == null) 
                return string.Empty;

            // Walks to the innermost exception. For example, a wrapper around a wrapper around a
            // ServiceResultException resolves to the ServiceResultException, whose status code
            // then becomes the error code.
            Exception innerException = e;
            while (innerException.InnerException != null)
                innerException = innerException.InnerException;

            // An ExpertException's own ServerCode takes precedence, so its inner chain is not used
            // to pick the code. It is used only later, by branches that read innerException.
            if (e is ExpertException)
                message.ErrorCode = (uint)((ExpertException)e).ServerCode;
            else
                message.ErrorCode = (innerException is ServiceResultException)
                    ? (uint) ((ServiceResultException) innerException).Result.StatusCode.Code
                    : (uint) Marshal.GetHRForException(innerException);

            // Every case sets Description. Apart from the default case, each one falls through to
            // the queue-and-send step at the end of the method.
            switch (message.ErrorCode)
            {
                // These cases match only when the error code equals the numeric value of an
                // Opc.Ua.ServerState member. The description is then just that state's name, with
                // no cause or action added.
                case (uint) Opc.Ua.ServerState.Running:
                    message.Description = Opc.Ua.ServerState.Running.ToString();
                    break;
                case (uint) Opc.Ua.ServerState.Failed:
                    message.Description = Opc.Ua.ServerState.Failed.ToString();
                    break;
                case (uint) Opc.Ua.ServerState.NoConfiguration:
                    message.Description = Opc.Ua.ServerState.NoConfiguration.ToString();
                    break;
                case (uint) Opc.Ua.ServerState.Suspended:
                    message.Description = Opc.Ua.ServerState.Suspended.ToString();
                    break;
                case (uint) Opc.Ua.ServerState.Shutdown:
                    message.Description = Opc.Ua.ServerState.Shutdown.ToString();
                    break;
                case (uint) Opc.Ua.ServerState.Test:
                    message.Description = Opc.Ua.ServerState.Test.ToString();
                    break;
                case (uint) Opc.Ua.ServerState.CommunicationFault:
                    message.Description = Opc.Ua.ServerState.CommunicationFault.ToString();
                    break;
                case (uint) Opc.Ua.ServerState.Unknown:
                    message.Description = Opc.Ua.ServerState.Unknown.ToString();
                    break;
                // Keep-alive loss. The follow-up text depends on the ExpertException's
                // InnerHResult, which is read here without a type check.
                case 0x87000010:
                {
                    message.Description = "Problem: OPC Expert stopped recieving keep alive updates from the OPC UA server called \"" + this.UserFriendlyName + "\"";
                    switch ((e as ExpertException).InnerHResult)
                    {
                        // For this inner code the text lists two likely causes, a server shutdown
                        // and a network issue, and then suggests a restart.
                        case 0x80310000:
                            message.Description += string.Format("{0}Cause: This could be happening because: ",
                                Environment.NewLine);
                            message.Description += string.Format(
                                "{0}- The server has been shutdown. (it may have crashed or been manually shutdown)",
                                Environment.NewLine);
                            message.Description +=
                                string.Format("{0}- There is a network issue between the server and client.", Environment.NewLine);

                            message.Description += string.Format("{0}Suggested action: Restart this OPC UA server and try the connection again.", Environment.NewLine);
                            break;
                        default:
                            //Don't really know the root cause of the error or have steps to resolve it, so just provide more details
                            var code = new StatusCode(((ExpertException) e).InnerHResult);
                            message.Description += string.Format("{0}The status code encountered: {1}", Environment.NewLine, code);
                            break;
                    }

                }
                    break;
                // Text for a computer that is reachable but where nothing listens on the port. It
                // names the computer by BrowsePath in the problem line and by UserFriendlyName in
                // the actions.
                case 0x80820000:
                    message.Description = "OPC Expert could not connect to " + this.UserFriendlyName +
                                   " on computer \"" + Computer.BrowsePath + "\"";
                    message.Description += string.Format(
                        "{0}Cause: No application is listening on the specified port.  Note: OPC Expert was able reach " +
                        Computer.BrowsePath +
                        " on the network (i.e. the computer is active).", Environment.NewLine);
                    message.Description += string.Format("{0}Suggested actions:", Environment.NewLine);
                    message.Description += string.Format("{0}\tEnsure {1} is running on the computer called " +
                                                         Computer.UserFriendlyName, Environment.NewLine, this.UserFriendlyName);
                    message.Description += string.Format("{0}\tEnsure the Server URL contains the correct:", Environment.NewLine);
                    message.Description += string.Format("{0}\t\t- Port number", Environment.NewLine);
                    message.Description += string.Format("{0}\t\t- Computer name", Environment.NewLine);
                    message.Description += string.Format("{0}\t\t- Endpoint path", Environment.NewLine);
                    break;
                // Fixed text for an endpoint that is no longer valid. The NewLine arguments passed
                // to string.Format are not used by these format strings; line breaks come from the
                // separate appends.
                case 0x80131501:
                    message.Description = "Problem: OPC Expert could not connect to the OPC UA server called \"" + this.UserFriendlyName + "\"";
                    message.Description += Environment.NewLine;
                    message.Description += string.Format("Cause: The OPC server endpoint (i.e. connection) is no longer valid.  This is probably because the OPC server is no longer running (it may have crashed or been manually shutdown).", Environment.NewLine);
                    message.Description += Environment.NewLine;
                    message.Description += string.Format("Suggested action: Restart this OPC server and try the connection again.", Environment.NewLine);
                    break;
                // This branch diagnoses the failure by probing the network. For a local computer
                // the cause is stated directly. For a remote one, a port check classifies the
                // result and, when needed, a ping follows.
                case 0x80131500:
                {
                    message.Description = "Problem: OPC Expert could not connect to " + this.Description + " on " +
                                       Computer.UserFriendlyName + " due to error 0x80131500. " + Environment.NewLine +
                                       Environment.NewLine;
                    // iErr encodes the probe result. 0 means something answered on the port, 1
                    // means the connection was refused, and 2 means no usable answer.
                    bool catch_state = false;
                    int iErr = 0;
                    // The port is parsed from the server Url. The Uri constructor throws if Url is
                    // not a valid absolute URI.
                    int lport = new Uri(thisServer.Url).Port;

                    // For a local computer no probe runs; the message assumes the server is not
                    // running on that port.
                    if (Computer.IsLocal)
                    {
                        message.Description += string.Format(
                            "Cause: OPC Expert was unable to find server {0} on localhost. (UA server is not running on port {1})",
                            this.Description, lport);
                        message.Description += Environment.NewLine;
                        message.Description += string.Format(
                            "Suggested action: Start OPC UA server on {0} and ensure it is using port {1}", Computer.UserFriendlyName,
                            lport);
                    }
                    else
                    {

                        string state = "";
                        try
                        {
                            // The port check is given the port, 10000, a state string and the
                            // default endpoint's URL. Its catch_state output alone decides between
                            // iErr 0 and 2.
                            Computer.CheckPort(lport, 10000, ref state, out catch_state, m_defaultendpoint.Description.EndpointUrl);
                            if (catch_state) iErr = 0;
                            else iErr = 2;
                        }
                        catch (Exception ex)
                        {
                            // A refused connection maps to 1 and any other socket error maps to 2.
                            // A non-socket exception leaves iErr at 0, so it is reported as a
                            // non-UA application on the port.
                            if (ex is SocketException)
                            {
                                // connection refused: the computer answered, but nothing listens on the port
                                if (((ex as SocketException).ErrorCode) == 10061)
                                    iErr = 1;
                                else
                                    iErr = 2;
                            }
                        }
                        // Three outcomes. With 0 the port answered but not as OPC UA, with 1 the
                        // server is not running, and any other value leads to the firewall and
                        // ping checks.
                        if (iErr == 0)
                        {
                            //UA Server might be running, but it may not be a UA server; reason: server url is invalid or unsupported
                            message.Description += string.Format(
                                "Cause: OPC Expert was able to connect to {0} on port {1} but the responding application is not OPC UA compliant.", Computer.UserFriendlyName, lport);
                            message.Description += Environment.NewLine;
                            message.Description += string.Format("Suggested action: Ensure to provide OPC Expert with the correct URL and port");
                        }
                        else if (iErr == 1)
                        {
                            //UA Server is not running  - i.e. the remote computer is reachable, but the server is not running
                            message.Description += string.Format("Cause: OPC UA server is not running on {0} (OPC Expert was able to reach to {0} on port {1})", Computer.UserFriendlyName, lport);
                            message.Description += Environment.NewLine;
                            message.Description += string.Format(
                                "Suggested action: Start OPC UA server on {0} and ensure it is using port {1}", Computer.UserFriendlyName, lport);
                        }
                        else
                        {
                            //Response when attempting to check local firewall
                            if (this.DiscoverySource == ServerDiscoveryType.LocalDiscoveryHost)
                            {
                                //LDS responded, there should have been network access
                                message.Description += string.Format("Cause: A firewall is active on {0} (since OPC UA LDS responded)", Computer.UserFriendlyName);
                                message.Description += Environment.NewLine;
                                message.Description += string.Format("Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                                // This break leaves the whole outer switch case, so a server found
                                // through the local discovery host is never pinged.
                                break;
                            }
                            try
                            {
                                string result = "";
                                // The ping goes to the computer's BrowsePath. A successful reply
                                // means the host is reachable, so the blocked port is blamed on a
                                // firewall.
                                PingReply reply = EComputer.Ping(Computer.BrowsePath, ref result);
                                if (reply.Status == IPStatus.Success)
                                {
                                    message.Description += string.Format("Cause: A firewall is active on {0} (Ping succeeded)", Computer.UserFriendlyName);
                                    message.Description += Environment.NewLine;
                                    message.Description += string.Format("Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                                }
                                else
                                {
                                    // A failed ping cannot tell a wrong computer name from a
                                    // firewall, so the text names both.
                                    message.Description += string.Format("Cause: Either the computer name is incorrect, or a firewall is blocking communication between OPC Expert and {0}." +
                                                                         "In both cases, OPC Expert is unable to get network access to {0}.", Computer.UserFriendlyName);
                                    message.Description += Environment.NewLine;
                                    message.Description += string.Format("Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                                }
                            }
                            catch (Exception)
                            {
                                // An exception from Ping gets the same text as a failed ping.
                                message.Description += string.Format("Cause: Either the computer name is incorrect, or a firewall is blocking communication between OPC Expert and {0}." +
                                                                     " In both cases, OPC Expert is unable to get network access to {0}.", Computer.UserFriendlyName);
                                message.Description += Environment.NewLine;
                                message.Description += string.Format("Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                            }
                        }
                    }
                }
                    // This break ends the 0x80131500 case, after any of its nested outcomes.
                    break;
                case 0x80131509:
                    // Timeout text. It assumes the port answered but the listener is not an OPC
                    // server.
                    message.Description = "A time out occurred trying to connect to the " + UserFriendlyName + " server." + Environment.NewLine;
                    message.Description += string.Format("{0}Cause: This is likely due to the following:", Environment.NewLine);
                    message.Description += string.Format("{0}\t- There is an application listening on the port number specified, but it is not an OPC Server", Environment.NewLine);
                    message.Description += string.Format("{0}Suggested action: Make sure the Server URL contains the correct:", Environment.NewLine);
                    message.Description += string.Format("{0}\t- port number.", Environment.NewLine);
                    message.Description += string.Format("{0}\t- Computer name.", Environment.NewLine);
                    message.Description += string.Format("{0}\t- And Endpoint path.", Environment.NewLine);
                    break;
                case 0x87000009:
                    // String.Format has no arguments here, so the text is used exactly as
                    // concatenated.
                    message.Description = string.Format("Lost connection with an underlying server that the " + UserFriendlyName + " server on " + Computer.UserFriendlyName + " is connect too unexpectedly.");
                    message.Description += string.Format("{0}Cause: This is likely due to any of the following:", Environment.NewLine);
                    message.Description += string.Format("{0}\t- The OPC COM server was suddenly terminated (maybe through Windows Task Manager), or", Environment.NewLine);
                    message.Description += string.Format("{0}\t- The underlying COM server for the " + UserFriendlyName + " server unexpectedly crashed", Environment.NewLine);
                    message.Description += string.Format("{0}Suggested action: OPC Expert will automatically attempt an OPC server reconnection.", Environment.NewLine);
                    break;
                case 0x80004005:
                {
                    // For this code the description comes from the computer's own CheckException,
                    // but only when the innermost exception is a SocketException. Otherwise
                    // Description keeps whatever the ResourceInfo constructor set.
                    SocketException socketException = innerException as SocketException;
                    if (socketException != null)
                        message.Description = Computer.CheckException(socketException, false);
                }
                    break;
                case 0x8700000E:
                    // Certificate-missing text with step-by-step instructions for reinstalling the
                    // certificate from the options dialog.
                    message.Description = "Problem: OPC Expert could not find its own OPC UA certificate in Windows certificate store";
                    message.Description += string.Format("{0}Cause: OPC Expert’s OPC UA certificate was either not installed or deleted.  This certificate should be located in the Windows certificate store in the following folder: (Certificates -> UA Applications -> Certificates).", Environment.NewLine);
                    message.Description += string.Format("{0}Suggested action: Do the following in OPC Expert", Environment.NewLine);
                    message.Description += string.Format("{0}- In OPC Expert’s main menu, select (Tools -> Options)", Environment.NewLine);
                    message.Description += string.Format("{0}- Refer to the “General” tab", Environment.NewLine);
                    message.Description += string.Format("{0}- Check the \"Install OPC UA certificate\" checkbox", Environment.NewLine);
                    message.Description += string.Format("{0}- Click the OK button", Environment.NewLine);
                    break;
                // Invalid-URL text; it quotes this server's Url.
                case 0x80BE0000:
                    message.Description = "Problem: OPC Expert could not connect to the OPC UA server called \"" + this.UserFriendlyName + "\"";
                    message.Description += string.Format("{0}Cause: The OPC UA server Url \"{1}\" is invalid or unsupported.", Environment.NewLine, Url);
                    message.Description += string.Format("{0}Suggested action: Ensure that the given Url is formatted correctly." , Environment.NewLine);
                    break;
                default:
                {
                    // A true result means the description came from base.CheckException. The
                    // method then returns right away, skipping the enqueue and send below.
                    if (GetUAStatusCodeDescription(message, innerException, e))
                        return message.Description;
                }
                    break;
            }

            // Every path that reaches this line queues the message on this server's ResourceInfo,
            // including the ServerState cases and the 0x80004005 case with no description set.
            this.ResourceInfo.EnqueueIfUnique(message);
            // SendMessage runs only when the caller asks for it. The message stays queued either
            // way.
            if (bSendMessage)
            {
                this.SendMessage();
            }

            return message.Description;
        }

        /// <summary>
        /// Gets the readable UA status code
        /// </summary>
        /// <returns>true if the exception was handed to the base class, which already reported it; otherwise false</returns>
        internal bool GetUAStatusCodeDescription(ResourceInfo message, Exception inner_exception, Exception exception)
        {
            // Alias used below to read Url when parsing the port.
            UAServer thisServer = this;
            // Each listed case that fills a description returns false, telling CheckException to
            // queue it. Only the 0x80310000 and 0x80AE0000 cases can break out instead, and only
            // when the innermost exception is not a ServiceResultException.
            switch (message.ErrorCode)
            {
                // Message-size limit text. It points the user at the server's transport quotas and
                // its MaxMessageSize setting.
                case (uint) StatusCodes.BadEncodingLimitsExceeded:
                    message.Description =
                        "Problem: An error occurred returning date from the " + UserFriendlyName + " server.";
                    message.Description += String.Format(
                        "{0}Cause: This occurs when the UA Server has reached the message size limit and cannot send the message.",
                        Environment.NewLine);
                    message.Description += String.Format(
                        "{0}Suggested actions: Increase the TransportQuotas of the UA server on the " +
                        Computer.BrowsePath + " computer.", Environment.NewLine);
                    message.Description += String.Format("{0} Increase the \"MaxMessageSize\" option for the UA Server",
                        Environment.NewLine);
                    return false;
                // Subscription limit text. It suggests a restart, waiting for old subscriptions to
                // time out, or raising MaxSubscriptionCount.
                case (uint) StatusCodes.BadTooManySubscriptions:
                    message.Description =
                        "Problem: An error occurred adding a subscription to the " + UserFriendlyName + " server.";
                    message.Description += String.Format(
                        "{0}Cause: This occurs when the UA Server has reached the subscription limit and will not accept any more subscriptions.",
                        Environment.NewLine);
                    message.Description += String.Format(
                        "{0}Suggested actions: Restart the OPC UA server on the  " + Computer.BrowsePath + " computer.",
                        Environment.NewLine);
                    message.Description += String.Format("{0}Wait for expired subscriptions\\connections to timeout. ",
                        Environment.NewLine);
                    message.Description += String.Format(
                        "{0} Increase the \"MaxSubscriptionCount\" option for the UA Server", Environment.NewLine);
                    return false;
                // Text for a server that is still starting or has shut down; it suggests checking
                // the server and retrying.
                case 0x800E0000:
                    message.Description = "Problem: An error occurred connecting to the " + UserFriendlyName + " server.";
                    message.Description += String.Format(
                        "{0}Cause: This occurs when the UA Server has not fully initialized or has been shutdown.",
                        Environment.NewLine);
                    message.Description += String.Format(
                        "{0}Suggested action: Ensure the UA Server is running on the " + Computer.BrowsePath +
                        " computer.  If the server is running, retry the connection.", Environment.NewLine);
                    return false;
                // Handled as a clock difference between the two computers; the fix offered is
                // syncing clocks or raising MaxRequestAge.
                case (uint) StatusCodes.BadInvalidTimestamp:
                    //unable to connect (clock sync issue)
                    message.Description = "Problem: An error occurred connecting to the " + UserFriendlyName + " server.";
                    message.Description += String.Format(
                        "{0}Cause: This occurs when the local computer and the remote computer \"" +
                        Computer.BrowsePath + "\" times are too far apart.", Environment.NewLine);
                    message.Description += String.Format("{0}Suggested action: Sync the computer times, or increase the \"MaxRequestAge\" parameter for the server \"" +
                                                         UserFriendlyName +" on computer \"" +
                                                         Computer.BrowsePath + "\"",
                        Environment.NewLine);
                    return false;

                // HistoryRead timestamp text. It is distinct from the connection-time case above,
                // although both concern timestamps.
                case (uint) StatusCodes.BadInvalidTimestampArgument:
                    //history read error - invalid timestamp
                    message.Description = "Problem: There was an issue performing a HistoryRead for the " + UserFriendlyName + " server.";
                    message.Description += String.Format("{0}Cause: The timestamps specified in the HistoryRead call was not a valid time.", Environment.NewLine);
                    message.Description += String.Format("{0}Suggested action: Specify a valid timestamp and/or specify the number of items to return.", Environment.NewLine);
                    return false;

                case 0x80130000:
                    // Builds a DiagnosticDescription from Problem, Cause and Action, then turns it
                    // into the description text through a string cast. The texts read the default
                    // endpoint's URL and application name.
                    InterProcess_Resources.DiagnosticDescription info2 = new InterProcess_Resources.DiagnosticDescription();
                    info2.Problem = $"OPC Expert was unable to connect to {Url}({m_defaultendpoint.Description.Server.ApplicationName})";
                    info2.Cause = "The OPC UA server is running, but the selected endpoint (" + m_defaultendpoint.Description.EndpointUrl + ") is no longer available.";
                    // The OPC UA wording of the status is appended only when the innermost
                    // exception carries a ServiceResultException status.
                    if (inner_exception is ServiceResultException)
                        info2.Cause += $"\r\nOPC UA defines this error as: {GetStatusCodeMessage(((inner_exception as ServiceResultException).Result.StatusCode))}";

                    info2.Action = $"There are at least 2 solutions for this problem{Environment.NewLine} 1. In OPC Expert, refresh the endpoint list and connect using an existing endpoint{Environment.NewLine} 2. In OPC UA server \"{Url}\"({m_defaultendpoint.Description.Server.ApplicationName}) enable the necessary endpoint ({m_defaultendpoint.Description.EndpointUrl}) again and restart the OPC UA server";
                    message.Description = (string)info2;
                    return false;
                // Same diagnosis as the 0x80131500 branch in CheckException, with the OPC UA
                // definition of the code added. Every outcome returns false from inside the case.
                case 0x808A0000:
                {
                    message.Description = "Problem: OPC Expert could not connect to " + Description + " on " + Computer.UserFriendlyName + " due to error 0x808A0000. " + Environment.NewLine
                                            + "OPC UA defines this error as: \n\"The variable should receive its value from another variable, but has never been configured to do so\"" + Environment.NewLine + Environment.NewLine;
                    bool catch_state = false;
                    int portState = 0;
                    // Port parsed from Url as before; a malformed Url throws here.
                    int lport = new Uri(thisServer.Url).Port;

                    // A local computer gets a direct cause and an early return, with no probe.
                    if (Computer.IsLocal)
                    {
                        message.Description += string.Format(
                            "Cause: OPC Expert was unable to find server {0} on localhost. (UA server is not running on port {1})",
                            Description, lport);
                        message.Description += Environment.NewLine;
                        message.Description += string.Format(
                            "Suggested action: Start OPC UA server on {0} and ensure it is using port {1}", Computer.UserFriendlyName,
                            lport);
                        return false;
                    }

                    try
                    {
                        string state = "";
                        Computer.CheckPort(lport, 10000, ref state, out catch_state, m_defaultendpoint.Description.EndpointUrl);
                        // Unlike CheckException, the port state here is read from
                        // Computer.MonitorPortResult after CheckPort, and catch_state is not used.
                        // Its values 0, 1 and anything else choose the three causes below.
                        portState = Computer.MonitorPortResult;
                    }
                    catch (Exception ex)
                    {
                        // Exception mapping: a refused connection gives 1, any other socket error
                        // gives 2, and a non-socket exception leaves portState at 0.
                        if (ex is SocketException)
                        {
                            // connection refused: the computer answered, but nothing listens on the port
                            portState = ((ex as SocketException).ErrorCode) == 10061 ? 1 : 2;
                        }
                    }

                    if (portState == 0)
                    {
                        message.Description += string.Format(
                            "Cause: OPC Expert was able to connect to {0} on port {1} but the responding application is not OPC UA compliant.", Computer.UserFriendlyName, lport);
                        message.Description += Environment.NewLine;
                        message.Description += string.Format("Suggested action: Ensure to provide OPC Expert with the correct URL and port");
                    }
                    else if (portState == 1)
                    {
                        message.Description += string.Format("Cause: OPC UA server is not running on {0} (OPC Expert was able to reach {0} on port {1})", Computer.UserFriendlyName, lport);
                        message.Description += Environment.NewLine;
                        message.Description += string.Format(
                            "Suggested action: Start OPC UA server on {0} and ensure it is using port {1}", Computer.UserFriendlyName, lport);
                    }
                    else
                    {
                        // A server found through the local discovery host skips the ping and
                        // returns at once with the firewall cause.
                        if (DiscoverySource == ServerDiscoveryType.LocalDiscoveryHost)
                        {
                            message.Description += string.Format("Cause: A firewall is active on {0} (since OPC UA LDS responded)", Computer.UserFriendlyName);
                            message.Description += Environment.NewLine;
                            message.Description += string.Format("Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                            return false;
                        }
                        try
                        {
                            string result = "";
                            // This ping uses this server's BrowsePath rather than the computer's.
                            // A null reply compares unequal to Success, so it takes the else
                            // branch.
                            PingReply reply = EComputer.Ping(BrowsePath, ref result);
                            if (reply?.Status == IPStatus.Success)
                            {
                                message.Description += string.Format("Cause: A firewall is active on {0} (Ping succeeded)", Computer.UserFriendlyName);
                                message.Description += Environment.NewLine;
                                message.Description += string.Format("Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                            }
                            else
                            {
                                message.Description += string.Format("Cause: Either the computer name is incorrect, or a firewall is blocking communication between OPC Expert and {0}." +
                                                                     "In both cases, OPC Expert is unable to get network access to {0}.", Computer.UserFriendlyName);
                                message.Description += Environment.NewLine;
                                message.Description += string.Format("Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                            }
                        }
                        catch (Exception)
                        {
                            // An exception from Ping gets the same text as a failed ping.
                            message.Description += string.Format("Cause: Either the computer name is incorrect, or a firewall is blocking communication between OPC Expert and {0}." +
                                                                 " In both cases, OPC Expert is unable to get network access to {0}.", Computer.UserFriendlyName);
                            message.Description += Environment.NewLine;
                            message.Description += string.Format("Suggested action: Deactivate (turn off) firewall on " + Computer.UserFriendlyName);
                        }
                    }
                }
                    return false;
                // Handled here only for a ServiceResultException. Any other exception breaks to
                // the fallback below. That fallback also needs a ServiceResultException, so such a
                // case ends in base.CheckException.
                case 0x80310000:
                    var temp_ex = inner_exception as ServiceResultException;
                    if (temp_ex != null)
                    {
                        InterProcess_Resources.DiagnosticDescription info3 = new InterProcess_Resources.DiagnosticDescription();
                        // Includes the OPC UA wording of the status code and blames an endpoint
                        // list that is stale after a configuration change.
                        info3.Problem = $"OPC Expert was unable to connect to {UserFriendlyName}. OPC UA defines this error as:\r\n{GetStatusCodeMessage(temp_ex.Result.StatusCode)}";
                        info3.Cause  = "OPC Expert was trying to use a non-existing endpoint. This typically happens if OPC Expert discovers OPC UA server endpoints, and (afterward) users change OPC server configuration.";
                        info3.Action= "Restart OPC Expert and try connecting again.";
                        message.Description = (string)info3;
                        return false;
                    }
                    break;
                // Probes the port, then picks one of two texts: a stopped server or an unreachable
                // computer. Both include the OPC UA wording of the status code.
                case 0x80AE0000:
                    var udp = inner_exception as ServiceResultException;
                    if (udp != null)
                    {
                        int state2 = 0;
                        int lport = new Uri(thisServer.Url).Port;
                        bool catch_state = false;

                        try
                        {
                            string result = "";
                            Computer.CheckPort(lport, 10000, ref result, out catch_state, m_defaultendpoint.Description.EndpointUrl);
                            // The state again comes from MonitorPortResult. A refused socket gives
                            // 1, another socket error gives 2, and a non-socket exception leaves
                            // 0.
                            state2 = Computer.MonitorPortResult;
                        }
                        catch (Exception ex)
                        {
                            if (ex is SocketException)
                            {
                                state2 = ((ex as SocketException).ErrorCode) == 10061 ? 1 : 2;
                            }
                        }

                        InterProcess_Resources.DiagnosticDescription info = new InterProcess_Resources.DiagnosticDescription();

                        // Only state 1 counts as a stopped server. States 0 and 2 both produce the
                        // unreachable-computer text, which lists network access, a firewall, and
                        // the computer not running.
                        if (state2 == 1)
                        {
                            info.Problem = "OPC Expert was unable to connect to " + UserFriendlyName + ".";
                            info.Cause =    "Cause: " + GuiFriendlyName + " is no longer running on computer " + Computer.BrowsePath + Environment.NewLine + Environment.NewLine +
                                            "OPC UA defines this error as: " + GetStatusCodeMessage(udp.Result.StatusCode);
                            info.Action = "Start " + GuiFriendlyName + " on computer " + Computer.BrowsePath + ".";
                        }
                        else
                        {
                            info.Problem = "OPC Expert was unable to connect to " + UserFriendlyName + ".";
                            info.Cause =    "Cause: OPC Expert was unable to reach computer " +Computer.BrowsePath + " for any of the following reasons: " + Environment.NewLine +
                                            "- This computer does not have network access to " + Computer.BrowsePath + Environment.NewLine + 
                                            "- A firewall is blocking access to " + Computer.BrowsePath + Environment.NewLine +
                                            "- " + Computer.BrowsePath + " is no longer running" + Environment.NewLine + Environment.NewLine + 
                                            "OPC UA defines this error as: " + GetStatusCodeMessage(udp.Result.StatusCode);
                            info.Action = "Ensure network connection";
                        }
                        
                        message.Description = (string)info;
                        return false;
                    }
                    break;
            }

            // Fallback for any ServiceResultException the cases above did not describe. It gives
            // the OPC UA wording plus the raw status code in brackets, for example "...
            // (BadTimeout)".
            var serviceException = inner_exception as ServiceResultException;
            if (serviceException != null)
            {
                string statusMessage = GetStatusCodeMessage(serviceException.Result.StatusCode);
                message.Description = "An error occurred. UA defines this error as: " + statusMessage + " (" + serviceException.Result.StatusCode.ToString() + ")";
                return false;
            }

            // No OPC UA status is available, so the base class builds the text with sending
            // disabled. Returning true makes CheckException return this text without queuing it
            // here.
            message.Description = base.CheckException(exception, false);
            return true;
        }
    }
}
