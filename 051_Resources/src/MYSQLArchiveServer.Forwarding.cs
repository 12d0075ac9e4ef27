/*
 * Holds the forwarding side of the MySQL archive server: static helpers that test whether a MySQL
 * connection string can open and whether a named database exists, and instance methods that accept
 * forwarded items and live updates. CheckSqlConnection uses HidePassword for its log text and, on
 * failure, escalates through a port probe and a ping to build a readable diagnosis in its ref
 * parameters. NewItems records each forwarded item under its source server before handing the
 * batch to ReInitializeItemAdded. LiveUpdate drains a queue of text lines under oWriteLiveLock,
 * applies each line to a matching SQLItem through SetItemProperties, and passes the resulting
 * containers to WriteLive.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using CommonInterfaces;
using System.Linq;
using Debugging;
using Resources.InterProcess;
using MySqlConnector;


namespace Resources
{
    public partial class MYSQLArchiveServer : EServer, IForward
    {
        /// <summary>
        /// The XmlRoot name "ServerOptions" makes these options serialize under the same root
        /// element name as the base options type.
        /// </summary>
        [Serializable]
        [XmlRoot(ElementName = "ServerOptions")]
        public class MySqlArchiveServerOptions : ServerOptions
        {

            public string CredentialsLocation { get; set; }
            /// <summary>
            /// XmlSerializer keeps this initializer value when the element is absent, so older
            /// option files read as false.
            /// </summary>
            public bool ReadFromSQL { get; set; } = false;

        }
        #region Forwarding methods of EServer

        #region IForward members


        /// <summary>
        /// Results come back only through the ref parameters: bReturn is true only when Open
        /// succeeds, sErrorMessage is replaced with a diagnosis on failure, and bFoundError is only
        /// ever set to true here, so its incoming value survives any path that does not set it.
        /// </summary>
        public static void CheckSqlConnection(string sPort, string sComputer, string sTempConnectionstring, ref string sErrorMessage, ref bool bReturn, ref bool bFoundError)
        {

            try
            {
                // The connection is opened only as a test and is disposed as soon as the using
                // block ends.
                using (MySqlConnection sqlconn = new MySqlConnection(sTempConnectionstring))
                {
                    sqlconn.Open();
                    bReturn = true;
                }
            }
            catch (Exception e)
            {
                bReturn = false;
                LogTrace.WriteError("20110901 - Failed connection to: " + HidePassword(sTempConnectionstring) + System.Environment.NewLine + System.Environment.NewLine + e.Message);
                sErrorMessage = e.Message;
                // These three message texts are treated as login or permission problems, so the
                // port probe and ping below are skipped for them.
                if (sErrorMessage.Contains("Login failed for user"))
                {
                    bFoundError = true;
                }
                else if (sErrorMessage.Contains("authorized")) //server principle xxx is not able to access the database yyy under the current security context
                {
                    bFoundError = true;
                }
                else if (sErrorMessage.Contains("permissions to create table"))
                {
                    bFoundError = true;
                }
                else
                {
                    //Check if the port is open on the remote machine.  If so, it implies that the SQL server service is not running there.
                    bool bPortIsResponding = false;
                    List<int> lsPorts = new List<int>();
                    // A non-numeric sPort throws here, and because this runs inside the catch
                    // block that exception leaves the method.
                    int iPort = int.Parse(sPort);
                    lsPorts.Add(iPort);
                    string sHost = sComputer;
                    ComputerPortScan cps = new ComputerPortScan(sHost, lsPorts);
                    // An empty result is treated as the port not answering, and the scanner's
                    // message for that port then replaces the connection error text.
                    List<int> responses = cps.StartAsyncPortChecks();
                    if (responses.Count() == 0)
                    {
                        string sMessage = cps.dErrorMessages[iPort];

                        bReturn = false;

                        //Store the returned error
                        LogTrace.WriteError("22010801 - Checking the port " + lsPorts[0].ToString() + " on computer " + sComputer + " failed.");

                        //Set the handed over error message to the found error message
                        sErrorMessage = sMessage;

                    }
                    else
                    {
                        bPortIsResponding = true;
                    }

                    // A responding port leads to the wrong-instance message, and bFoundError is
                    // left untouched on this path.
                    if (bPortIsResponding)
                    {
                        sErrorMessage = "The SQL Server could not be reached however the port did successfully responded. Please confirm that the SQL instance is correct.";
                    }
                    else
                    {
                        // After a failed port check, sErrorMessage holds the scanner's message
                        // rather than the exception text, so this match is made against that
                        // message.
                        if (sErrorMessage.Contains("No connection could be made because the target machine actively refused it"))
                        {
                            bFoundError = true;
                            sErrorMessage = "Problem: OPC Expert was able to reach \"" + sComputer + "\" on port " + sPort + ", but SQL server is not listening on this port" + System.Environment.NewLine + System.Environment.NewLine + "Cause: SQL server(or one of its services) is not running" + System.Environment.NewLine + System.Environment.NewLine + "Suggested action: Start SQL server";
                        }

                        else
                        {
                            // Without a refused-connection message, a ping separates a host that
                            // is alive but filtered from one that does not answer at all.
                            sErrorMessage = "Problem: OPC Expert was unable to connect to \"" + sComputer + "\" on port " + sPort;
                            //Generic exception but most likely cause is a firewall blocking the traffic
                            System.Net.NetworkInformation.Ping ip = new System.Net.NetworkInformation.Ping();
                            System.Net.NetworkInformation.PingReply pr = null;
                            try
                            {
                                // Ping.Send can throw, for example on a host name that cannot be
                                // resolved; the inner catch gives the same firewall conclusion as
                                // a failed ping.
                                pr = ip.Send(sComputer);
                                if (pr.Status == System.Net.NetworkInformation.IPStatus.Success)
                                {
                                    sErrorMessage += ", but \"" + sComputer + "\" did respond to a Ping request (so it is alive).";
                                    sErrorMessage += System.Environment.NewLine + "Cause: A firewall is blocking communication.";
                                }
                                else
                                {
                                    sErrorMessage += ". Also, \"" + sComputer + "\" did not respond to a Ping request.";
                                    sErrorMessage += System.Environment.NewLine + "Cause: The most common issue is a firewall is blocking communication.";
                                }
                            }
                            catch (Exception)
                            {
                                sErrorMessage += ". Also, and \"" + sComputer + "\" did not respond to a Ping request.";
                                sErrorMessage += System.Environment.NewLine + System.Environment.NewLine + "Cause: The most common issue is a firewall is blocking communication.";
                            }
                            // The suggested action is appended whichever of the three ping
                            // outcomes occurred.
                            sErrorMessage += System.Environment.NewLine + System.Environment.NewLine + "Suggested action: Either add a port exception for port " + sPort + " or deactivate <turn off> the firewall to \"" + sComputer + "\" ";

                            bFoundError = true;
                        }
                    }
                }

            }

        }

        /// <summary>
        /// The password is masked by parsing the string and rewriting it; if parsing fails, a fixed
        /// placeholder is returned, so none of the original string is logged.
        /// </summary>
        private static string HidePassword(string sConnectionstring)
        {
            try
            {
                MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(sConnectionstring);
                if (builder.ContainsKey("Password"))
                    builder.Password = "*****";
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return "<connection string hidden>";
            }
        }

        /// <summary>
        /// bFoundDatabase is only ever set to true, and every exception is swallowed, so a failed
        /// connection leaves the caller's value as it was. The comparison lowercases both sides, so
        /// "Archive" matches a listed "archive".
        /// </summary>
        public static void CheckSqlDatabase(string sTempConnectionstring, string sDatabaseName, ref bool bFoundDatabase)
        {
            try
            {
                using (MySqlConnection mqlCon = new MySqlConnection(sTempConnectionstring))
                {
                    mqlCon.Open();

                    // Check if database exists
                    string sCommand = "SHOW DATABASES;";

                    MySqlCommand cmd = new MySqlCommand(sCommand, mqlCon);
                    MySqlDataReader drow = null;
                    drow = cmd.ExecuteReader();
                    // The outer loop walks any further result sets, and both loops stop at the
                    // first match.
                    do
                    {
                        while (drow.Read())
                        {
                            if (drow.GetString(0).ToString().ToLower() == sDatabaseName.ToLower()) bFoundDatabase = true;
                            if (bFoundDatabase)
                            {
                                //We got the information we need
                                break;
                            }
                        }
                        if (bFoundDatabase)
                        {
                            break;
                        }
                    } while (drow.NextResult());

                }

            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Adding new items to the historical sql server.  Each forwarded item is remembered per source server so that
        /// notifications (e.g. live updates) can be passed back to each server.
        /// </summary>
        /// <param name="forwarditems"></param>
        public void NewItems(Dictionary<EItem, EItem> forwarditems)
        {
            // Items are grouped by item.Key.Server; only the keys are stored, and a key forwarded
            // twice is added to its server's list twice.
            foreach (var item in forwarditems)
            {
                if (!_InputInformation.ContainsKey(item.Key.Server))
                    _InputInformation.Add(item.Key.Server, new List<EItem>());
                _InputInformation[item.Key.Server].Add(item.Key);
            }

            //We have some memory stored in a dictionary, so we grab the Child items and then register them to, well, respond to 
            //activities (e.g. live update)
            ReInitializeItemAdded(forwarditems);
        }




        public void UnInitialize()
        {
            Disconnect();
        }


        /// <summary>
        /// Takes live line updates to update items in real-time.  Each line holds the item id, value, quality and source timestamp.
        /// </summary>
        /// <param name="livelineupdates"></param>
        /// <returns></returns>
        public List<ItemContainer> LiveUpdate(Queue<string> livelineupdates)
        {
            //Put this lock here in case of live update, where both the events and the program itself could be inputting information 
            //i.e. mirroring reconnection with live data streaming.
            lock (oWriteLiveLock)
            {
                List<ItemContainer> results = new List<ItemContainer>();


                // The count is logged before the loop empties the queue.
                System.Diagnostics.Debug.WriteLine("Number of live items in the sql server update: " + livelineupdates.Count);
                //Process every queued line update.
                while (livelineupdates.Count > 0)
                {
                    string sLine = livelineupdates.Dequeue() as string;
                    string[] lineupdate = Interfaces.SplitLineInformation(sLine, 5).ToArray();

                    // A line whose first field is "*" produces no container.
                    if (lineupdate[0] == "*") continue;

                    // Lines for ids not in Items are dropped without any message.
                    if (!Items.ContainsKey(lineupdate[0]))
                        continue;
                    SQLItem sqlitem = Items[lineupdate[0]] as SQLItem;
                    SetItemProperties(sqlitem, lineupdate);

                    // The container captures the value, quality and timestamp just written by
                    // SetItemProperties.
                    results.Add(new ItemContainer(sqlitem, sqlitem.Properties.Value, sqlitem.Properties.GetQuality(), sqlitem.Properties.SourceTimestamp));
                }

                //Write the container to the datagridview
                WriteLive(results);

                // WriteLive is called and the list is returned even when no line matched, in which
                // case the list is empty.
                return results;
            }
        }
        /// <summary>
        /// The value is converted to the item's DataType, quality is parsed as uint and the
        /// timestamp is shifted to local time. A parse failure throws out of LiveUpdate; the lock
        /// statement releases the lock, and lines not yet dequeued stay in the queue.
        /// </summary>
        private void SetItemProperties(SQLItem sqlitem, string[] lineupdate)
        {
            ItemProperties prop = sqlitem.Properties;
            prop.Value = Interfaces.ConvertValueToType(sqlitem.Properties.DataType, lineupdate[1]);
            prop.SetQuality(uint.Parse(lineupdate[2]));
            // A timestamp without zone information parses as Unspecified, and ToLocalTime treats
            // that as UTC, shifting it by the local offset.
            prop.SourceTimestamp = DateTime.Parse(lineupdate[3]).ToLocalTime();

            // The modified properties object is written back through SetProperties.
            sqlitem.SetProperties(prop);
        }


        #endregion

        #endregion

        /// <summary>
        /// Pairs a group's item names with their values as two parallel lists, with an optional
        /// container; the two-list constructor leaves _GroupContainer null.
        /// </summary>
        private class ExcelHistoryValue
        {
            public List<string> _GroupItems = new List<string>();
            public List<string> _GroupValues = new List<string>();
            public ItemContainer _GroupContainer;
            public ExcelHistoryValue(List<string> _items, List<string> _vals, ItemContainer _gropval)
            {
                _GroupItems = _items;
                _GroupValues = _vals;
                _GroupContainer = _gropval;
            }

            public ExcelHistoryValue(List<string> _items, List<string> _vals)
            {
                _GroupItems = _items;
                _GroupValues = _vals;
            }
        }

        /// <summary>
        /// A plain value record of five strings locating an item by computer, ProgID, server id,
        /// item id and item path.
        /// </summary>
        private struct ItemTable
        {
            public string sComputer;
            public string sProgID;
            public string sServerID;
            public string sItemID;
            public string sItemPath;
        }
    }
}
