/*
 * Decides whether the product runs licensed or in demo mode and keeps that answer current for the
 * life of the process. Initialize loads a key, runs IsActivated once, then arms a one-shot timer
 * whose callback, TimerFired, repeats the check and hands the result to CheckStatus, which either
 * re-arms the timer or raises DemoExpired. IsActivated tries its routes in a fixed order: fixed
 * plugin keys, a named Windows service, named running processes, a site-license key validated by a
 * remote OPC UA server, and finally a decoded key matched against a machine serial and date
 * limits. Every route writes back into the shared m_information pack and the type and expiry
 * flags, and connection problems are queued for GetLastError.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Management;
using System.Data.SqlClient; //Access to the database
using System.ServiceProcess;
using System.Threading;
using System.Linq;
using Opc.Ua;
using Resources;
namespace Licensing
{
    public partial class LicenseManager : IDisposable
    {
        /// <summary>
        /// Raised by CheckStatus with the activation message string of the last check as sender,
        /// not with this manager.
        /// </summary>
        public delegate void demoexpiredhandler(object sender, EventArgs e);
        /// <summary>
        /// Raised by WriteTheKeyToTheRegistry with the updated pack when a site-license key first
        /// gains its verification marker.
        /// </summary>
        public delegate void keychangedhandler(Object sender, LicenseManager.InformationPack newkey);

        /// <summary>
        /// Set by IsActivated according to the route that granted, or was tried for, the license,
        /// and copied into InformationPack.LicenseType at the shared exit.
        /// </summary>
        public enum eLicenseType { Process, SiteServer, SiteClient, Single, Plugin, RestApiSiteServer }
        /// <summary>
        /// Result of the most recent IsActivated run, written by Initialize, ForceLicenseCheck and
        /// TimerFired.
        /// </summary>
        bool m_licensed = false;
        /// <summary>
        /// Set only when the assembly build date falls after the date carried in the key; nothing
        /// in this class sets it back to false.
        /// </summary>
        bool m_LicensedDateExpired = false;
        bool m_MaintenanceExpired = false;
        /// <summary>
        /// Becomes true only for keys carrying a site-server marker.
        /// </summary>
        bool m_sitelicense = false;
        bool m_licenseexpired = false;
        LicenseManager.eLicenseType m_licensetype = LicenseManager.eLicenseType.Single;
        /// <summary>
        /// Milliseconds before the timer fires; StartDemoTimer replaces it with 30 minutes for site
        /// clients.
        /// </summary>
        int m_timeout = 0;
        Version m_AssemblyVersion;
        /// <summary>
        /// Host name taken from a site-license key by ParseHostNameFromKey.
        /// </summary>
        string m_host = "";

        /// <summary>
        /// True once a stored site key is seen ending with SiteLicenseVerificationKey, meaning an
        /// earlier check against the server succeeded.
        /// </summary>
        bool m_SiteLicenseVerified = false;
        /// <summary>
        /// True when a previously verified site key fails its current check; CheckStatus then uses
        /// up the grace period instead of expiring at once, and CheckSiteLicense chooses its
        /// message from it.
        /// </summary>
        bool m_PendingVerification
        {
            get
            {
                // TimerFired clears m_licensed before re-checking, so while that check runs this
                // reads true for any verified key.
                return !m_licensed && m_SiteLicenseVerified;
            }
        }

        /// <summary>
        /// InformationPack is a struct, so this field holds the manager's own copy, which
        /// IsActivated updates in place.
        /// </summary>
        LicenseManager.InformationPack m_information = new InformationPack();
        /// <summary>
        /// Compared with the upper-cased entered key in IsActivated; the first grants a Plugin
        /// license, the second sets the result false and lets the other routes run.
        /// </summary>
        const string SelvaRoFlexPlugin = "4CFC70E9-9E82-4E1E-AA2F-87EBCC199415";
        const string DatapoolPlugin = "0E72A95A-E04C-4A09-9735-8EB44662D43A";
        /// <summary>
        /// Appended to a site key after the server has confirmed it; ParseHostNameFromKey strips it
        /// again and records its presence.
        /// </summary>
        const string SiteLicenseVerificationKey = "\r\n\r\n";
        /// <summary>
        /// Prefix that marks a key as a site-license client key; the text after it names the server
        /// host.
        /// </summary>
        const string SiteLicenseKey = "SiteServer:";

        /// <summary>
        /// Four days in milliseconds (345,600,000), which fits in an int; for site clients
        /// CheckStatus subtracts m_timeout from it after each failed check.
        /// </summary>
        int m_GracePeriod = (int)TimeSpan.FromDays(4).TotalMilliseconds;
        /// <summary>
        /// Filled by CheckSiteLicense, drained one entry at a time by GetLastError.
        /// </summary>
        ResourceQueue m_errors = new ResourceQueue();
        public const string WebsiteUrl = "www.product-site.example";

        public event demoexpiredhandler DemoExpired;
        /// <summary>
        /// One-shot timer created by StartDemoTimer, re-armed by CheckStatus, disposed by Stop.
        /// </summary>
        Timer m_demotimer;

        public event keychangedhandler KeyChanged;


        public bool LicensedDateExpired
        {
            get { return m_LicensedDateExpired; }
        }
        public bool MaintenanceExpired
        {
            get { return m_MaintenanceExpired; }
        }
        public bool Licensed
        {
            get { return m_licensed; }
        }
        public LicenseManager.eLicenseType LicenseType
        {
            get
            {
                return m_licensetype;
            }
        }

        /// <summary>
        /// Because the pack is a struct, the getter hands out a copy; changes to it reach the
        /// manager only when assigned back through the setter.
        /// </summary>
        public LicenseManager.InformationPack Information
        {
            get
            {
                return m_information;
            }
            set
            {
                m_information = value;
            }
        }
        public bool SiteLicense
        {
            get
            {
                return m_sitelicense;
            }
        }
        public string SiteLicenseHost
        {
            get { return m_host; }
        }
        /// <summary>
        /// timeout is the delay in milliseconds before the first timed re-check; the version's
        /// Build and Revision are turned into a build date by IsActivated.
        /// </summary>
        public LicenseManager(int timeout, LicenseManager.InformationPack information, Version _AssemblyVersion)
        {
            m_timeout = timeout;
            m_information = information;
            m_AssemblyVersion = _AssemblyVersion;
        }

        public bool LicenseExpired
        {
            get { return this.m_licenseexpired; }
        }
        /// <summary>
        /// DemoExpired must be subscribed before this call or it throws. IsActivated must run
        /// before StartDemoTimer because it sets m_licensetype, which picks the timer interval.
        /// </summary>
        public void Initialize()
        {
            if (DemoExpired == null)
                throw new ArgumentNullException("The expired method has not been set. Cannot initialize the Licensing class.");

            // With no key in the caller's pack, the whole pack is replaced by the registry one, so
            // other fields passed in are dropped; OPCEx, for example, is then null and
            // CheckOverTime only logs.
            if (String.IsNullOrEmpty(m_information.LicenseKey))
                m_information = LoadLicensingFromRegistry();

            bool SuggestReboot;
            string info;
            m_licensed = this.IsActivated(out info, this.m_information.LicenseKey, out SuggestReboot);

            StartDemoTimer();
        }

        /// <summary>
        /// For site clients the interval becomes 30 minutes and the grace period is reset to four
        /// days, allowing 192 failed checks before expiry (345,600,000 / 1,800,000). Other types
        /// use the constructor timeout, where zero fires at once. The period is Infinite, so each
        /// firing is a single shot.
        /// </summary>
        private void StartDemoTimer()
        {
            int timeout = this.m_timeout;
            if (this.m_licensetype == eLicenseType.SiteClient)
            {
                this.m_timeout = (int)TimeSpan.FromMinutes(30).TotalMilliseconds;
                this.m_GracePeriod = (int)TimeSpan.FromDays(4).TotalMilliseconds;
            }
            this.m_demotimer = new Timer(new TimerCallback(this.TimerFired), null, this.m_timeout, Timeout.Infinite);
        }

        /// <summary>
        /// Reads the default value as the key, plus contact fields, from the product's key under
        /// the 64-bit software hive, then tries the WOW6432Node view if that key is absent. Any
        /// exception is swallowed, and with neither key present an empty pack with null strings is
        /// returned. OPCEx, Licensed and the other fields are never set here.
        /// </summary>
        public static LicenseManager.InformationPack LoadLicensingFromRegistry()
        {
            LicenseManager.InformationPack information = new InformationPack();
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\OPC Expert"))
                {
                    if (key != null)
                    {
                        information.LicenseKey = key.GetValue("")?.ToString();
                        information.Name = key.GetValue("Name")?.ToString();
                        information.Company = key.GetValue("CompanyName")?.ToString();
                        information.Email = key.GetValue("Email")?.ToString();
                        information.Phone = key.GetValue("Phone")?.ToString();
                    }
                    else
                    {
                        //fall back to the 32 bit location
                        using (Microsoft.Win32.RegistryKey key32bit = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\OPC Expert"))
                        {
                            if (key32bit != null)
                            {
                                information.LicenseKey = key32bit.GetValue("").ToString();
                                information.Name = key32bit.GetValue("Name").ToString();
                                information.Company = key32bit.GetValue("CompanyName").ToString();
                                information.Email = key32bit.GetValue("Email").ToString();
                                information.Phone = key32bit.GetValue("Phone").ToString();
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
            return information;
        }

        /// <summary>
        /// Builds a throwaway manager with zero timeout and the executing assembly's version and
        /// runs one IsActivated through ForceLicenseCheck. It returns the pack as that check
        /// updated it (key, type, Licensed). No timer is started.
        /// </summary>
        static public LicenseManager.InformationPack GetLicenseInformation(LicenseManager.InformationPack _currentfound)
        {
            LicenseManager licensing = new LicenseManager(0, _currentfound, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            
            string info;
            bool SuggestReboot = false;
            // The pack is returned whatever the outcome; callers read its Licensed field for the
            // result.
            if (licensing.ForceLicenseCheck(out info, out SuggestReboot)) //activated our app anyway
                return licensing.m_information;
            else
                return licensing.m_information;
        }


        /// <summary>
        /// Synchronous re-check that updates m_licensed only; it neither touches the timer nor
        /// raises DemoExpired.
        /// </summary>
        public bool ForceLicenseCheck(out string info, out bool bSuggestReboot)
        {
 
            this.m_licensed = this.IsActivated(out info, this.m_information.LicenseKey, out bSuggestReboot);
            return this.m_licensed;
        }

        /// <summary>
        /// Looks up the key in a WebLicense table over TCP with Windows authentication. Returns
        /// true if the expiry is still ahead and either this machine matches the last recorded host
        /// (timestamp refreshed) or the last connection is over four days old (host and time move
        /// to this machine). Example: another host connected two days ago, so neither branch runs
        /// and the result is false.
        /// </summary>
        private bool WebLicenseCheck(string sClientKey, string sClientIPAddress)
        {
            bool returnResult = false;
            try
            {
                string sDataSource = "dbhost.example\\SQLEXPRESS";
                string sSecurity = "Trusted_Connection = yes;";
                string s3 = "OPCExpertWeb";
                // The machine name is what gets compared with, and stored into, the
                // LastIPAddressConnected column.
                string thehost = System.Environment.MachineName;
                string thestring = "Data Source=" + sDataSource + ";" + "Network Library=DBMSSOCN;" +//tcp/ip network
                                    sSecurity + "Connection Timeout = 60;" +
                                    "Initial Catalog=" + s3 + ";MultipleActiveResultSets=true;";

                using (SqlConnection sqlconnection = new SqlConnection(thestring))
                {
                    sqlconnection.Open();

                    DateTime expireDate = new DateTime();
                    string iPAddressConnected = "";
                    DateTime lastConnected = new DateTime();
                    string thequery = "select ExpiredDate, LastIPAddressConnected, LastConnectedTime from OPCExpertWeb.dbo.WebLicense where License = @license";
                    using (SqlCommand sQLCommandToRun = new SqlCommand(thequery, sqlconnection))
                    {
                        sQLCommandToRun.Parameters.AddWithValue("@license", sClientKey ?? string.Empty);
                        using (SqlDataReader sQLDataReader = sQLCommandToRun.ExecuteReader())
                        {
                            // The result of Read is not checked; with no matching row, GetDateTime
                            // throws and the catch returns false.
                            sQLDataReader.Read();
                            expireDate = sQLDataReader.GetDateTime(0);
                            // The stored value is trimmed before comparison, so trailing padding
                            // does not stop a match.
                            iPAddressConnected = sQLDataReader.GetString(1).Trim();
                            lastConnected = sQLDataReader.GetDateTime(2);
                            if (expireDate < DateTime.Now) //maintenance is expired
                            {
                                returnResult = false;
                            }
                            else
                            {
                                int resultupdated = 0;
                                if (iPAddressConnected == thehost)//last connected, so just update the time, no problem
                                {
                                    SqlCommand updateLicense = new SqlCommand("update OPCExpertWeb.dbo.WebLicense set LastConnectedTime = @now where License = @license", sqlconnection);
                                    updateLicense.Parameters.AddWithValue("@now", DateTime.Now);
                                    updateLicense.Parameters.AddWithValue("@license", sClientKey ?? string.Empty);
                                    resultupdated = updateLicense.ExecuteNonQuery();
                                    returnResult = true;
                                }
                                else if ((DateTime.Now - lastConnected) > new TimeSpan(4, 0, 0, 0))
                                {
                                    SqlCommand updateLicense = new SqlCommand("update OPCExpertWeb.dbo.WebLicense set LastConnectedTime = @now, LastIPAddressConnected = @host where License = @license", sqlconnection);
                                    updateLicense.Parameters.AddWithValue("@now", DateTime.Now);
                                    updateLicense.Parameters.AddWithValue("@host", thehost);
                                    updateLicense.Parameters.AddWithValue("@license", sClientKey ?? string.Empty);
                                    resultupdated = updateLicense.ExecuteNonQuery();
                                    returnResult = true;

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception )
            {
                returnResult = false;
            }
            return returnResult;
        }

        /// <summary>
        /// Judges a client presenting licensekey from remoteipaddresses. A different key, compared
        /// case-insensitively with nulls equal, is accepted. The same key as this manager's is
        /// accepted only if one of this computer's addresses is in the list, i.e. the request comes
        /// from this machine. Example: same key with a list holding none of the local addresses
        /// returns false.
        /// </summary>
        public bool CheckRemoteLicense(string licensekey, List<string> remoteipaddresses)
        {
            bool statusok = false;
            if (licensekey?.ToLower() != this.m_information.LicenseKey?.ToLower())
                statusok = true;
            else
            {
                EComputer localcomputer = new EComputer(null, "localhost");
                foreach (System.Net.IPAddress ip in localcomputer.IPAddresses)
                {
                    // Exact string match on IPAddress.ToString output, so the list must use the
                    // same textual form.
                    if (remoteipaddresses.Contains(ip.ToString()))
                        statusok = true;
                }
            }

            return statusok;
        }

        /// <summary>
        /// Tri-state result: true if the server was reached and its Validate method answered true;
        /// false if it answered otherwise or any exception was thrown; null if the connection
        /// failed. message is filled in the null and exception cases.
        /// </summary>
        private bool? CheckSiteLicense(string location, ref string message)
        {
            
            // The endpoint is opc.tcp on the given host with fixed port 57888 and a fixed path.
            UriBuilder fullurl = new UriBuilder("opc.tcp", location, 57888, "OpcExpert");
            EComputer otherComputer = new EComputer(null, fullurl.Host);


            ApplicationDescription description = new ApplicationDescription();
            description.DiscoveryUrls = new StringCollection();
            description.DiscoveryUrls.Add(fullurl.ToString());
            description.ApplicationName = new LocalizedText("OPC Expert");

            bool statusok = false;
            try
            {
                UAServer opcServer = new UAServer(otherComputer, description);
                try
                {
                    opcServer.Connect();
                }
                catch (Exception ex)
                {
                    message = "Could not connect to the site license host \"" + location + "\"";
                    message += "The error was: " + ex.ToString();
                    return null;
                }
                // Connect can return without throwing yet leave the server disconnected. The
                // message then depends on m_PendingVerification: grace-period wording for a
                // verified key, demo wording otherwise.
                if (!opcServer.Connected)
                {
                    message = "The site license server is currently unavailable.";
                    message += Environment.NewLine;
                    message += Environment.NewLine;


                    if (this.m_PendingVerification)
                    {
                        // Shows the whole days left in m_GracePeriod as already reduced by earlier
                        // CheckStatus runs.
                        message += "OPC Expert is still running in licensed mode and will attempt to re-establish the connection.  If the connection cannot be re-established within " + TimeSpan.FromMilliseconds(this.m_GracePeriod).Days.ToString() + " days, OPC Expert will revert to demo mode.";
                    }
                    else
                        message += "This connection has never been verified, OPC Expert is running in Demo Mode and will expire in " + TimeSpan.FromMilliseconds(this.m_timeout).Hours.ToString() + " hours.  Make sure you entered the site license computer correctly and make sure that this computer has network access to the site license computer.";


                    // The server's first queued connection error gets the full message prefixed to
                    // its description and is queued in m_errors for GetLastError.
                    ResourceInfo error = opcServer.ResourceInfo.Count > 0 ? opcServer.ResourceInfo.Dequeue() : null;
                    message += Environment.NewLine;
                    message += Environment.NewLine;
                    message += "The error from the connection attempt: ";
                    message += Environment.NewLine;  
                    message += error.Description;
                    error.Description=error.Description.Insert(0, message);
                    this.m_errors.Enqueue(error);
                    return null;
                }

                // This machine's MAC address is the only argument sent; the remote server decides
                // validity.
                string mac = EComputer.GetMacAddress();


                // Node ids are fixed; the parent node uses namespace 2 while the Validate method
                // node uses namespace 3.
                UABranch expertsystem = new UABranch
                    (opcServer,
                    new ReferenceDescription()
                    {
                        NodeId = new ExpandedNodeId("ns=2;s=_System->_ExpertSystem"),
                        BrowseName = new QualifiedName("ns=2;s=_System->_ExpertSystem"),
                        DisplayName = "_ExpertSystem"
                    });

                UAItem validateitem = new UAItem(expertsystem,
                    new ReferenceDescription()
                    {
                        NodeId =
                            new ExpandedNodeId("ns=3;s=_System->_ExpertSystem.Validate"),
                        BrowseName = new QualifiedName("ns=3;s=_ExpertSystem.Validate"),
                        DisplayName = "Validate"
                    });

                // Only the first output argument is used; its text is parsed as a boolean, and
                // unparseable text leaves statusok false.
                IList<object> arr = opcServer.CallMethod(expertsystem, validateitem, new object[] { mac });
                object isvalid = arr[0];
                object re = arr[1];
                object sc = arr[2];
                Boolean.TryParse(isvalid.ToString(), out statusok);
                opcServer.Disconnect();
            }
            catch (Exception ex)
            {
                statusok = false;
                ResourceInfo resourceinfo = new ResourceInfo(location, location);
                message = "There was a problem checking the site licence.";
                message += Environment.NewLine;
                message += ex.Message;
                resourceinfo.Description = message;
                this.m_errors.Enqueue(resourceinfo);
            }
            return statusok;
        }
        /// <summary>
        /// Disposes and clears the timer so no further TimerFired runs are scheduled; with no timer
        /// it only clears the field.
        /// </summary>
        private void Stop()
        {
            this.m_demotimer?.Dispose();
            this.m_demotimer = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread. m_licensed is cleared before the check, so
        /// m_PendingVerification follows the verification flag during it.
        /// </summary>
        private void TimerFired(Object state)
        {
            this.m_licensed = false;
            bool SuggestReboot;
            string info;
            this.m_licensed = this.IsActivated(out info, this.m_information.LicenseKey, out SuggestReboot);
            CheckStatus(info);
        }

        
        /// <summary>
        /// Decides expiry after a timed check. Example: for a pending site client with a 30-minute
        /// timeout, each call lowers the grace period by 1,800,000 ms, and the 192nd brings it to
        /// zero and raises DemoExpired. Every other case expires exactly when unlicensed. On expiry
        /// the timer is not re-armed, so checks stop.
        /// </summary>
        private void CheckStatus(string info)
        {
            bool demoexpired = false;
            // A site client whose key was never verified is not pending, so it falls to the else
            // branch and expires on its first failed check.
            if (this.m_licensetype == eLicenseType.SiteClient && this.m_PendingVerification)
            {
                this.m_GracePeriod -= this.m_timeout;
                if (this.m_GracePeriod<=0)
                {
                    demoexpired = true;
                }
            }
            else
                demoexpired = !this.m_licensed;

            this.m_licenseexpired = demoexpired;
            if (demoexpired)
                this.DemoExpired?.Invoke(info, new EventArgs());

            else
            {
                //restart the timer.
                this.m_demotimer?.Change(this.m_timeout, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Decodes the string as hex pairs into characters, turning byte 218 into CRLF, and accepts
        /// it if any line contains "Serial Number:". Example: "41DA42" becomes "A", CRLF, "B".
        /// Empty input, odd length or a non-hex pair return false.
        /// </summary>
        public bool IsValidEAF(string sEAF)
        {
            bool returnResult = false;
            string buf = "";
            string str = "";

            buf = sEAF;
            Random R = new Random();
            if (buf.Length <= 0)
            {
                return false;
            }

            int nLen = buf.Length;
            if (nLen % 2 != 0)
            {
                return false;
            }

            for (int i = 0; i < nLen; i += 2)
            {
                string buf1 = buf[i].ToString() + buf[i + 1].ToString();
                int nChar = 0;
                try
                {
                    nChar = System.Convert.ToInt32(buf1, 16);
                }
                catch (Exception)
                {
                    return false;
                }

                if (nChar == 218)
                    str += "\r\n";
                else
                    str += ((char)nChar).ToString();
            }

            // Splitting on '\n' leaves '\r' at line ends, which does not affect the Contains test.
            string[] splitlinestr = str.Split(new char[] { '\n' });

            foreach (String s in splitlinestr)
            {
                if (s.Contains("Serial Number:"))
                {
                    returnResult = true; //this is a true EAF file 
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Turns each pair of hex digits into one hex digit, (second − first) mod 16, then requires
        /// the first eight derived digits to form a real yyyyMMdd date. Example: pair "3A" gives 10
        /// − 3 = 7, pair "A3" gives 3 + 16 − 10 = 9. Odd length, non-hex characters or fewer than
        /// 16 input characters throw and yield false.
        /// </summary>
        public bool IsValidKey(string sKey)
        {
            bool returnResult = false;
            try
            {
                char[] cChar = sKey.ToCharArray();
                string strKeyInterp ="";
                for (int i = 0; i < cChar.Count(); i++)
                {
                    if (i % 2 == 0)
                    {
                        string strChar1 = "";
                        strChar1 += cChar[i].ToString();
                        string strChar2 = "";
                        strChar2 += cChar[i + 1].ToString();
                        long valueChar1 = System.Convert.ToInt32(strChar1, 16);
                        long valueChar2 = System.Convert.ToInt32(strChar2, 16);
                        long valueResult = 0;
                        // Adding 0x10 wraps a negative difference back into 0..15.
                        if ((valueChar2 - valueChar1) < 0)
                            valueResult = valueChar2 + 0x10 - valueChar1;
                        else
                            valueResult = valueChar2 - valueChar1;
                        strKeyInterp += string.Format("{0}", valueResult.ToString("X"));
                    }
                }

                
                string serialNumber = "";
                string dateStr = strKeyInterp.Substring(0, 8);
                DateTime dateTest = new DateTime(int.Parse(dateStr.Substring(0, 4)), int.Parse(dateStr.Substring(4, 2)), int.Parse(dateStr.Substring(6, 2)));
                if (dateTest == new DateTime())
                {
                    returnResult = false;
                }
                else
                {
                    returnResult = true;
                }

                
            }
            catch (Exception)
            {
                returnResult = false;
            }


            return returnResult;
        }

        /// <summary>
        /// Routes are tried in order, and the plugin and process routes jump straight to free_up.
        /// Any exception leaves through the outer catch, which runs CheckOverTime, puts the
        /// exception text in ActivationInformation, returns false and leaves the pack's key, type
        /// and Licensed unchanged.
        /// </summary>
        internal bool IsActivated(out string ActivationInformation, string licenseKey, out bool bSuggestReboot)
        {
            
            bSuggestReboot = false;

            bool returnResult = false;


            try
            {
                returnResult = false;
                string enteredKey = licenseKey;
                ActivationInformation = "";
                string keyLines = "";
      
                string volumeSerialNumber = "";
                string hardDriveSerialNumber = "";

              

                string strMacAddress = "";

                // Copies the previous result into the pack first, so an early return leaves the
                // pack showing the last known state.
                this.m_information.Licensed = this.Licensed;
                if (!string.IsNullOrEmpty(enteredKey))
                {
                    // Upper-casing lets keys entered in lower case still match the upper-case
                    // constants.
                    switch (enteredKey.ToUpper())
                    { //Kept in here only for backwards compatibility
                        case SelvaRoFlexPlugin://Flex plugin license
                            returnResult = true;
                            break;
                        case DatapoolPlugin://Datapool Plugin
                            returnResult = false;
                            break;
                    }

                    if (returnResult)
                    {
                        ActivationInformation = "OPC Expert UA Server is fully functional running the Orbitek Diagnostics Plugin";
                        this.m_licensetype = eLicenseType.Plugin;
                        
                        goto free_up;
                    }

                }

                //check for running in process mode.
                
                bool isServiceRunning = Environment.OSVersion.Platform == PlatformID.Win32NT && ServiceController.GetServices().ToList().Exists(s => s.ServiceName == "AutomationService"
                        && s.DisplayName == "FlexII AutomationService");

                if (isServiceRunning)
                {
                    returnResult = true;
                }

                if(returnResult)
                {
                    ActivationInformation = "OPC Expert is fully functional for Orbitek Diagnostics installations";
                    m_licensetype = eLicenseType.Process;
                }
                else
                {

                    // Scans process names case-insensitively; the first match grants a Process
                    // license. Exceptions from reading individual processes are ignored.
                    foreach (Process currentProcess in Process.GetProcesses())
                    {
                        try
                        {
                            if (currentProcess.ProcessName.ToLower() == "splitonline" ||
                                currentProcess.ProcessName.ToLower() == "splitopcsvc" ||
                                currentProcess.ProcessName.ToLower() == "splitonlineservice")
                            {
                                returnResult = true;
                                ActivationInformation = "OPC Expert is fully functional for Tessaro Systems installations";
                                m_licensetype = eLicenseType.Process;
                                goto free_up;
                            }
                        }
                        catch { }
                    }

                string hardDriveSerialNumberFromRegistry = null;
                try
                {
                    // The pack's key is preferred, the registry key is read only when it is empty,
                    // and enteredKey is used only if both are empty.
                    if (this.m_information.LicenseKey == null || this.m_information.LicenseKey == "")
                    {   //Old versions return null or empty so try and read from the registry
                        hardDriveSerialNumberFromRegistry = LicenseManager.LoadLicensingFromRegistry().LicenseKey;
                    }
                    else
                    {   //new versions return not null and not empty
                        hardDriveSerialNumberFromRegistry = this.m_information.LicenseKey;
                    }
                }
                catch (Exception ) { }

                if (!string.IsNullOrEmpty(hardDriveSerialNumberFromRegistry))
                    keyLines = hardDriveSerialNumberFromRegistry;
                else if (!String.IsNullOrEmpty(enteredKey))
                    keyLines = enteredKey;

                if (keyLines?.StartsWith(SiteLicenseKey)??false)
                {//its a site license client
                    this.m_licensetype = eLicenseType.SiteClient;
                    // Besides returning the host, this sets m_host and, for a marked key,
                    // m_SiteLicenseVerified.
                    string host = this.ParseHostNameFromKey(keyLines);
                    string message = "";
                    bool? valid = CheckSiteLicense(host, ref message);
                    if (valid == true)
                    {
                        //site license and connection are good;
                        returnResult = true;
                        ActivationInformation = "OPC Expert is fully functional";
                        // The marker is added and KeyChanged raised only on the first success, so
                        // later runs know the key was verified and can use the grace period.
                        if (!keyLines.EndsWith(SiteLicenseVerificationKey))
                        {
		                        keyLines += SiteLicenseVerificationKey;
		                        this.WriteTheKeyToTheRegistry(keyLines);
                        }
                        
                    }
                    else if (valid == false)
                    {
                        //we could connect and the site license check failed
                        ActivationInformation = "Problem: OPC Expert activation failed" + Environment.NewLine + Environment.NewLine +
                            "Cause: OPC Expert was able to reach its site-license server running on computer \"" + host + "\". However, the site-license server is not activated."
                            + Environment.NewLine + Environment.NewLine +
                            "Solution: Activate OPC Expert, running on computer \"" + host + "\", and ensure to configure it as a site - license server.";
                    }
                    else
                    {
                        //we could not connect to the site license server. 
                        ActivationInformation = "OPC Expert could not verify the site license.";
                        ActivationInformation += Environment.NewLine;
                        ActivationInformation += message;

                    }
                    
                }
                else
                {
                    // Dashes and spaces are removed, so both the grouped form from
                    // GetUserFriendlyActivationCode and the raw form are accepted.
                    keyLines = keyLines.Replace("-", "");
                    keyLines = keyLines.Replace(" ", "");
                    // This early return skips free_up, so the pack's key and type are not updated
                    // and m_licensetype keeps its previous value.
                    if (keyLines == "")
                    {
                        ActivationInformation = "Activation Failed because there is no activation key present.";
                        this.m_information.Licensed = this.Licensed;
                        CheckOverTime(this.m_information.OPCEx);
                        return false;
                    }
                    char[] cChar = keyLines.ToCharArray();
                    // In the decoded value, characters 0–7 hold a yyyyMMdd date and characters
                    // 8–15 may hold a type marker.
                    string strKeyInterp = LicenseManagerStatic.ReviewValue(keyLines);


                    this.m_licensetype = LicenseManager.eLicenseType.Single;
                    string dateStr = strKeyInterp.Substring(0, 8);
                    bool sitelicense = false;
                    int workstationlimit = 0;
                    string workstationstr = "";
                    bool isTempLic = false;
                    DateTime tempExpiration = new DateTime();
                    try
                    {
                        // Only decoded values longer than 26 characters are inspected for markers:
                        // "AAAAAAAA" for a site server with its workstation limit in 21–25;
                        // "AAAABBBB" for a temporary site server expiring at 23:00 on the date in
                        // 0–7; "TEMPLIC" in 8–14 for a temporary key whose expiry date sits in
                        // 15–22. A parse failure is swallowed and leaves the flags as set so far.
                        if (strKeyInterp.Length > 26)
                        {
                            string siteLicenseSegment = strKeyInterp.ToUpper().Substring(8, 8);
                            if (strKeyInterp.ToUpper().Substring(8, 8) == "AAAAAAAA")
                            {
                                sitelicense = true;
                                this.m_sitelicense = sitelicense;
                                this.m_licensetype = eLicenseType.SiteServer;
                                workstationstr = strKeyInterp.Substring(21, 5);
                                // A non-numeric limit leaves workstationlimit and LicenseLimit at
                                // zero.
                                Int32.TryParse(workstationstr, out workstationlimit);
                                this.m_information.LicenseLimit = workstationlimit;
                            }
                            else if (strKeyInterp.ToUpper().Substring(8, 8) == "AAAABBBB")
                            {
                                sitelicense = true;
                                this.m_sitelicense = sitelicense;
                                this.m_licensetype = eLicenseType.SiteServer;
                                workstationstr = strKeyInterp.Substring(21, 5);
                                Int32.TryParse(workstationstr, out workstationlimit);
                                this.m_information.LicenseLimit = workstationlimit;

                                isTempLic = true;

                                string tempExpDate = strKeyInterp.Substring(0, 8);
                                tempExpiration = new DateTime(int.Parse(tempExpDate.Substring(0, 4)),
                                    int.Parse(tempExpDate.Substring(4, 2)),
                                    int.Parse(tempExpDate.Substring(6, 2)), 23, 00, 00);
                            }

                            else if (strKeyInterp.ToUpper().Substring(8, 7) == "TEMPLIC")
                            {
                                isTempLic = true;

                                string tempExpDate = strKeyInterp.Substring(15, 8);
                                tempExpiration = new DateTime(int.Parse(tempExpDate.Substring(0, 4)),
                                    int.Parse(tempExpDate.Substring(4, 2)),
                                    int.Parse(tempExpDate.Substring(6, 2)), 23, 00, 00);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    
                    // The serial to compare is everything after the header: from 26 for site keys,
                    // from 23 for temporary keys, from 8 otherwise. Example: a plain key decoding
                    // to eight date digits plus "1A2B3C4D" gives "1A2B3C4D". A decoded value
                    // shorter than 8 characters throws into the outer catch.
                    string cmpKeyVal = "";
                    if (sitelicense)
                    {
                        cmpKeyVal = strKeyInterp.Substring(26, (strKeyInterp.Length - 26));
                    }
                    else if (isTempLic)
                        cmpKeyVal = strKeyInterp.Substring(23, (strKeyInterp.Length - 23));

                    else
                        cmpKeyVal = strKeyInterp.Substring(8, (strKeyInterp.Length - 8));

                    bool? nResult = false;
                    // Fills volumeSerialNumber, the value cmpKeyVal must equal, and
                    // bSuggestReboot; an empty serial is reported as demo mode below.
                    LicenseManagerStatic.GetHardDriveInfo(out volumeSerialNumber, out String sDID, out strMacAddress, out nResult, cmpKeyVal, false, out bSuggestReboot);
                    bool bTimeOK = false;

                    try
                    {
                        DateTime CDay;
                        // Build date is the base plus Build days plus Revision × 2 seconds.
                        // Example: Build 100, Revision 21600 gives 100 days after the base at
                        // 12:00. Because the key date is midnight, a nonzero revision on the key's
                        // own day already fails the check.
                        DateTime Base = new DateTime(2000, 1, 1);
                        Base = Base.AddDays(m_AssemblyVersion.Build);
                        CDay = Base.AddSeconds(m_AssemblyVersion.Revision * 2);
                        if (dateStr.Length > 7)
                        {
                            DateTime theDateStr = new DateTime(int.Parse(dateStr.Substring(0, 4)), int.Parse(dateStr.Substring(4, 2)), int.Parse(dateStr.Substring(6, 2)));
                            if (CDay <= theDateStr)
                                bTimeOK = true;
                            else
                            {
                                this.m_LicensedDateExpired = true;
                                Debugging.LogTrace.WriteError("19072501 - Activation Failed because it does not match the configuration.");
                            }

                            // Temporary keys also need the current local time to be before their
                            // 23:00 expiry.
                            if (bTimeOK && isTempLic)
                            {
                                DateTime currentTime = DateTime.Now;
                                if (currentTime < tempExpiration)
                                    bTimeOK = true;
                                else
                                    bTimeOK = false;
                            }
                            // Set from the key date alone, whether or not activation succeeds.
                            this.m_MaintenanceExpired = theDateStr < DateTime.Now;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (volumeSerialNumber != "")
                            Debugging.LogTrace.WriteError("22050201 - There was an exception trying to check the key. Exception: " + ex.Message);
                    }
                    // Both conditions are required: a case-insensitive serial match and passed
                    // date checks.
                    if (cmpKeyVal.ToLower() == volumeSerialNumber.ToLower() && bTimeOK)
                    {
                        ActivationInformation = "OPC Expert is fully functional";
                        returnResult = true;
                    }
                    else
                    {
                        
                        if (volumeSerialNumber == "")
                        {
                            Debugging.LogTrace.WriteInfo("21121610 - OPC Expert is running in Demo mode.");
                            if (sitelicense)
                                ActivationInformation = "OPC Expert could not verify the site license.";
                            else
                                ActivationInformation = "OPC Expert could not verify the license.";
                        }
                        else
                        {
                            if (sitelicense)
                                ActivationInformation = "OPC Expert could not verify the site license.";
                            else
                                ActivationInformation = "OPC Expert could not verify the license.";
                            // The compared values go through OPCTIEncode, so the log line does not
                            // hold them as plain text.
                            Debugging.LogTrace.WriteImportantInfo("22092602 - " + LicenseManager.OPCTIEncode("ActivationKeySerialNumber: " + cmpKeyVal + " VolumeSerialNumber: " + volumeSerialNumber + " Version date: " + bTimeOK));
                            Debugging.LogTrace.WriteError("19072502 - Activation Failed because it does not match the configuration.");

                        }
                    }
                }
            
            }//end
// Shared exit for the plugin, process and key routes. On failure CheckOverTime may end the
// process; otherwise the key (with the marker if one was added, or with dashes and spaces
// removed), the type and the result are stored back into the pack.
free_up:
            if (!returnResult)
                CheckOverTime(m_information.OPCEx);
            this.m_information.LicenseKey = keyLines;
            this.m_information.LicenseType = this.m_licensetype;
            this.m_information.Licensed = returnResult;
            return returnResult;
            }
            catch (Exception ex)
            {//something failed so Demo this puppy
                CheckOverTime(this.m_information.OPCEx);
                ActivationInformation = ex.Message;
                return false;    
            }
        }

        /// <summary>
        /// Reads characters 6–7 as a two-digit year (plus 2000), 8–9 as the month and 10–11 as the
        /// day. If that date is more than 90 days ago, it calls OnMonthsExpired, waits 60 seconds
        /// and exits the process with code 0. Null or empty input is only logged; short or
        /// non-numeric input throws and is logged, and execution continues.
        /// </summary>
        private static void CheckOverTime(string sToCheck)
        {
            try
            {
                if (string.IsNullOrEmpty(sToCheck))
                {
                    Debugging.LogTrace.WriteImportantInfo(Debugging.LogTrace.GetCurrentMethod(1) + ": parameter sToCheck is \"" + sToCheck + "\"");
                    return;
                }
                DateTime ttlm = new DateTime(2000 + int.Parse(sToCheck.Substring(6, 2)), int.Parse(sToCheck.Substring(8, 2)), int.Parse(sToCheck.Substring(10, 2)), 00, 00, 00);
                TimeSpan t = DateTime.Now - ttlm;
                if (t > new TimeSpan(90, 0, 0, 0))
                {
                    LicenseManagerStatic.OnMonthsExpired(sToCheck);
                    System.Threading.Thread.Sleep(60000);
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                Debugging.LogTrace.WriteError(ex);
            }
        }


        /// <summary>
        /// Only stores the key in m_information and raises KeyChanged with the updated pack; this
        /// method itself writes nothing to the registry.
        /// </summary>
        private void WriteTheKeyToTheRegistry(string keyToCheck)
        {
            this.m_information.LicenseKey = keyToCheck;
            this.KeyChanged?.Invoke(this, m_information);
        }
        /// <summary>
        /// Example: "SiteServer: host1" followed by the marker returns "host1" and sets
        /// m_SiteLicenseVerified. Replace removes every occurrence of the prefix, not only the
        /// leading one.
        /// </summary>
        private string ParseHostNameFromKey(string thefullkey)
        {
            string thekey = thefullkey.Replace(SiteLicenseKey, "");
            if (thekey.EndsWith(SiteLicenseVerificationKey))
            {
                this.m_SiteLicenseVerified = true;
                thekey = thekey.Replace(SiteLicenseVerificationKey, "");
            }
            thekey = thekey.Trim();
            this.m_host = thekey;
            return thekey;
        }

        /// <summary>
        /// Builds "A", one two-letter token for a random offset, four tokens for the zero-padded
        /// length, then one token per character. Each code is shifted by the offset and wrapped by
        /// subtracting 126 when above 126. Example: offset 10 and "Hi" give indices 58, 58, 58, 60
        /// for "0002", then 82 and 115. A fresh offset each call makes repeated inputs encode
        /// differently.
        /// </summary>
        private static string OPCTIEncode(string myFileString)
        {
            Dictionary<int, string> tl = new Dictionary<int, string>();
            tl[0] = "MC";
            tl[1] = "LM";
            tl[2] = "SF";
            tl[3] = "XW";
            tl[4] = "NR";
            tl[5] = "UW";
            tl[6] = "RG";
            tl[7] = "WF";
            tl[8] = "PY";
            tl[9] = "HR";
            tl[10] = "LH";
            tl[11] = "VI";
            tl[12] = "LQ";
            tl[13] = "OP";
            tl[14] = "OS";
            tl[15] = "ZE";
            tl[16] = "YO";
            tl[17] = "GX";
            tl[18] = "CT";
            tl[19] = "RP";
            tl[20] = "WP";
            tl[21] = "HU";
            tl[22] = "PU";
            tl[23] = "MB";
            tl[24] = "CR";
            tl[25] = "EM";
            tl[26] = "HC";
            tl[27] = "BU";
            tl[28] = "JJ";
            tl[29] = "MZ";
            tl[30] = "TA";
            tl[31] = "RB";
            tl[32] = "IH";
            tl[33] = "ER";
            tl[34] = "XV";
            tl[35] = "CW";
            tl[36] = "FR";
            tl[37] = "QD";
            tl[38] = "KB";
            tl[39] = "VT";
            tl[40] = "GM";
            tl[41] = "CX";
            tl[42] = "HX";
            tl[43] = "CS";
            tl[44] = "MG";
            tl[45] = "TB";
            tl[46] = "VQ";
            tl[47] = "QA";
            tl[48] = "AW";
            tl[49] = "CV";
            tl[50] = "RM";
            tl[51] = "UO";
            tl[52] = "NE";
            tl[53] = "AV";
            tl[54] = "ML";
            tl[55] = "UF";
            tl[56] = "QL";
            tl[57] = "BO";
            tl[58] = "QI";
            tl[59] = "CM";
            tl[60] = "MQ";
            tl[61] = "TM";
            tl[62] = "HO";
            tl[63] = "PW";
            tl[64] = "LF";
            tl[65] = "EL";
            tl[66] = "FH";
            tl[67] = "UM";
            tl[68] = "EX";
            tl[69] = "RS";
            tl[70] = "HS";
            tl[71] = "FI";
            tl[72] = "GI";
            tl[73] = "NY";
            tl[74] = "FF";
            tl[75] = "YG";
            tl[76] = "HA";
            tl[77] = "MD";
            tl[78] = "TZ";
            tl[79] = "HM";
            tl[80] = "FA";
            tl[81] = "XY";
            tl[82] = "OC";
            tl[83] = "EA";
            tl[84] = "YT";
            tl[85] = "UV";
            tl[86] = "TD";
            tl[87] = "RU";
            tl[88] = "EE";
            tl[89] = "RA";
            tl[90] = "CE";
            tl[91] = "IZ";
            tl[92] = "YU";
            tl[93] = "CO";
            tl[94] = "OO";
            tl[95] = "MO";
            tl[96] = "MR";
            tl[97] = "QJ";
            tl[98] = "HH";
            tl[99] = "SP";
            tl[100] = "CQ";
            tl[101] = "TE";
            tl[102] = "FW";
            tl[103] = "WB";
            tl[104] = "WG";
            tl[105] = "LS";
            tl[106] = "YV";
            tl[107] = "DS";
            tl[108] = "KY";
            tl[109] = "JP";
            tl[110] = "UL";
            tl[111] = "AB";
            tl[112] = "KS";
            tl[113] = "ME";
            tl[114] = "MT";
            tl[115] = "OA";
            tl[116] = "HP";
            tl[117] = "CY";
            tl[118] = "YW";
            tl[119] = "IX";
            tl[120] = "QU";
            tl[121] = "WC";
            tl[122] = "FG";
            tl[123] = "XK";
            tl[124] = "EW";
            tl[125] = "XM";
            tl[126] = "YM";
            tl[127] = "GW";

            string _myEncryptedString = "A";

            Random random = new Random();

            // Next's upper bound is exclusive, so the offset is 0 to 125.
            int bRnd = random.Next(0, 126);
            _myEncryptedString += tl[bRnd];

            string myLengthString = myFileString.Length.ToString("D4");

            foreach (char c in myLengthString)
            {
                int nc = c + bRnd;
                // Example: 'z' (122) with offset 10 gives 132, which wraps to 6.
                if (nc > 126)
                    nc -= 126;

                _myEncryptedString += tl[nc];
            }

            foreach (char c in myFileString)
            {
                int nc = c + bRnd;
                if (nc > 126)
                    nc -= 126;

                _myEncryptedString += tl[nc];
            }

            return _myEncryptedString;
        }

        /// <summary>
        /// Returns the oldest queued error, or null when the queue is empty; each error is returned
        /// once.
        /// </summary>
        public Resources.ResourceInfo GetLastError()
        {
            if (m_errors.Count > 0)
                return m_errors.Dequeue();
            else
                return null;
        }

        /// <summary>
        /// Keeps the last backslash-separated segment up to its first '&amp;'. Example:
        /// "USB\VID_1&amp;PID_2\ABC123&amp;0" gives "ABC123".
        /// </summary>
        private static string parseSerialFromDeviceID(string deviceId)
        {
            string[] splitDeviceId = deviceId.Split(new char[] { '\\' });
            string[] splitVolumeId;

            int arrSize = splitDeviceId.Length - 1;

            splitVolumeId = splitDeviceId[arrSize].Split(new char[] { '&' });
            string serial = splitVolumeId[0];
            return serial;
        }
        /// <summary>
        /// Returns the text between the first two double quotes, e.g. x "abc" y gives abc; with
        /// fewer than two quotes the Substring length is negative and it throws.
        /// </summary>
        private static string getValueInQuotes(string inValue)
        {
            string sValue = "";

            int iFirst = 0;
            int iSecond = 0;
            iFirst = inValue.IndexOf("\"");
            iSecond = inValue.IndexOf("\"", iFirst + 1);

            sValue = inValue.Substring(iFirst + 1, iSecond - iFirst - 1);
            return sValue;
        }
        /// <summary>
        /// Only stops the timer; event subscriptions are left as they are.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
        }

        /// <summary>
        /// Value type, so assigning or returning it copies all fields; the manager's own copy
        /// changes only through its field or the Information setter.
        /// </summary>
        public struct InformationPack
        {
            public string Company { get; set; }
            public string Email { get; set; }
            public string Phone { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// CheckOverTime reads a date from positions 6–11 of this value.
            /// </summary>
            public string OPCEx { get; set; }
            public string OPCExLocation { get; set; }
            public string LicenseKey { get; set; }
            public bool Licensed { get; set; }
            public eLicenseType LicenseType { get; set; }
            public int LicenseLimit { get; set; }

            public object MacAddress { get; set; }

            public string RestApiServer { get; set; }

            public String PurchaseCode { get; set; }

            /// <summary>
            /// Removes dashes from LicenseKey, inserts a dash before every fourth character after
            /// the first and upper-cases the result. Example: "abcd1234ef" gives "ABCD-1234-EF". A
            /// null LicenseKey throws.
            /// </summary>
            public string GetUserFriendlyActivationCode()
            {
                string activationCode = string.Empty;

                string macAddress = LicenseKey;
                macAddress = macAddress.Replace("-", "");
                for (int i = 0;i<macAddress.Length;i++)
                {
                    if (i>0 && i % 4 == 0)
                    {
                        activationCode += "-";
                    }
                    
                    activationCode += macAddress[i].ToString();
                }
                return activationCode.ToUpper();
            }
        }

        public class Drive
        {
            /// <summary>
            /// Win32 call that fills the volume name, file-system name and serial number for a root
            /// path and returns false on failure.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
            static extern bool GetVolumeInformation(string rootPathName, System.Text.StringBuilder volumeNameBuffer,
                int volumeNameSize, ref uint volumeSerialNumber, ref uint maximumComponentLength,
                ref uint fileSystemFlags, System.Text.StringBuilder fileSystemNameBuffer, int nFileSystemNameSize);

            /// <summary>
            /// Builds the root path "X:\" from the letter, e.g. "C" gives "C:\". It returns null
            /// when the call fails, and otherwise the names and the 32-bit volume serial.
            /// </summary>
            public static Drive GetDrive(string driveLetter)
            {
                var volumeNameBuffer = new System.Text.StringBuilder(255);
                uint volumeSerialNumber = 0;
                uint maximumComponentLength = 0;
                uint fileSystemFlags = 0;
                var fileSystemNameBuffer = new System.Text.StringBuilder(255);

                bool result = GetVolumeInformation(
                    string.Format(@"{0}:\", driveLetter),
                    volumeNameBuffer,
                    volumeNameBuffer.Capacity,
                    ref volumeSerialNumber,
                    ref maximumComponentLength,
                    ref fileSystemFlags,
                    fileSystemNameBuffer,
                    fileSystemNameBuffer.Capacity
                );

                if (result == false)
                    return null;

                var drive = new Drive
                {
                    DriveLetter = driveLetter,
                    FileSystemName = fileSystemNameBuffer.ToString(),
                    VolumeName = volumeNameBuffer.ToString(),
                    SerialNumber = volumeSerialNumber
                };

                return drive;
            }

            public string VolumeName { get; private set; }
            public string FileSystemName { get; private set; }
            public UInt32 SerialNumber { get; private set; }
            public string DriveLetter { get; private set; }
        }

    }

}
