/*
 * Windows Forms dialog for activating the application's license. It collects contact details and
 * one of four licensing choices: generate an activation request, enter a key, point at a site
 * license computer, or use an online licensing server. The constructors prefill the form through
 * SetupForm from a license information pack and the static license manager. Verify License and
 * Remove License talk to a site license computer over OPC UA, to the static manager, or to the
 * event subscriber. The four option radios sit in separate group boxes, so the CheckedChanged
 * handlers keep them mutually exclusive and enable the box of the chosen option. A caller
 * constructs the form, shows it modally and reads NewPack once DialogResult is OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using QRCoder;
using Debugging;
using Opc.Ua;
using Opc.Ua.Client;
using Resources.Extensions;

namespace OPCExpert
{
    public partial class Activation : Form
    {
        #region Attributes

        /// <summary>
        /// Shows an error icon and tooltip beside the activation key box or the site host box. OK
        /// and local verification clear it before validating, so marks left by SetupForm do not
        /// outlive the next attempt.
        /// </summary>
        private ErrorProvider m_Error = new ErrorProvider();

        /// <summary>
        /// Result of the dialog. btn_OK_Click, and the online branch of Verify, copy the contact
        /// fields, the LicenseKey string and the online server settings into it. The parameterless
        /// constructor starts with a fresh pack; the other constructors store the pack they were
        /// given.
        /// </summary>
        public Licensing.LicenseManager.InformationPack NewPack;

        /// <summary>
        /// Latches for Ctrl+U, Ctrl+S and Ctrl+B, set in Activation_KeyDown. This class only ever
        /// assigns them true, so once a combination has been pressed it stays latched for the life
        /// of the form.
        /// </summary>
        private bool bU = false;
        private bool bS = false;
        private bool bB = false;

        #endregion

        #region Properties
        /// <summary>
        /// Activation request text supplied to the remote-activation constructor, which is the only
        /// place it is assigned. In every other mode it stays null.
        /// </summary>
        public string EAF { get; private set; }

        /// <summary>
        /// When true, OK, QR Code and Copy EAF work from EAF instead of building a new request from
        /// the contact boxes, and OK skips all contact validation.
        /// </summary>
        public bool RemoteActivationMode { get; set; } = false;

        /// <summary>
        /// Read straight from the "already have a key" radio. The setter has an empty body, so
        /// assigning this property changes nothing; the radio is the only state.
        /// </summary>
        public bool HasActivationKey
        {
            get
            {
                return this.rbtn_UserHasKey.Checked;
            }
            set
            {
            }
        }

        /// <summary>
        /// Same pattern as HasActivationKey, but for the site license radio. Writes are discarded.
        /// </summary>
        public bool HasSiteLicense
        {
            get
            {
                return this.rb_sitelicense.Checked;
            }
            set
            {
            }
        }


        /// <summary>
        /// Key string stored into NewPack and into verification packs. With the site option it
        /// becomes a prefixed host reference, for example host "plant-01" gives
        /// "SiteServer:plant-01". Online and plain-key modes both return the activation key box
        /// text as it stands.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                if (rb_sitelicense.Checked)
                {
                    return "SiteServer:" + this.tb_HostnameSiteLicense.Text;
                }
                else if (rb_online_licensing.Checked)
                {
                    return this.tb_ActivationKey.Text;
                }
                else
                {
                    return this.tb_ActivationKey.Text;
                }
            }
        }

        #endregion

        #region Events

        #region Delegates

        /// <summary>
        /// Parameterless callback type that reports success as a bool; used for _RemoveLicence.
        /// </summary>
        public delegate bool delvoidvoid();

        #endregion

        #region Events

        /// <summary>
        /// Raised by Remove License to delete the stored license; its bool picks the success or
        /// failure message. A handler must be attached before that button is used, because invoking
        /// an event with no subscribers throws NullReferenceException. With several subscribers
        /// only the last handler's return value is seen.
        /// </summary>
        public event delvoidvoid _RemoveLicence;

        #endregion

        #endregion

        #region Contructor

        /// <summary>
        /// Prefills the form from the static manager's current information, but NewPack starts as a
        /// new empty pack, so OK fills it only from what the form shows.
        /// </summary>
        public Activation()
        {
            NewPack = new Licensing.LicenseManager.InformationPack();
            // Must run before SetupForm, which writes to the text boxes and radios that
            // InitializeComponent creates and wires to their handlers.
            this.InitializeComponent();

            this.SetupForm(Licensing.LicenseManagerStatic.Information);
        }
        /// <summary>
        /// Keeps the caller's pack as NewPack and prefills the form from it.
        /// </summary>
        public Activation(Licensing.LicenseManager.InformationPack information)
        {
            NewPack = information;
            this.InitializeComponent();

            this.SetupForm(information);
        }

        /// <summary>
        /// Remote activation mode for a request produced on another computer. The body runs after
        /// the chained constructor, so SetupForm has already run with RemoteActivationMode at its
        /// default of false. EAF and the mode flag are set only afterwards, and the site license
        /// option is then disabled.
        /// </summary>
        public Activation(string eaf, Licensing.LicenseManager.InformationPack information) : this(information)
        {
            this.EAF = eaf;
            this.RemoteActivationMode = true;
            this.rb_sitelicense.Enabled = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the whole form from a pack. It copies the contact fields, then refreshes the
        /// static license state unless in remote mode. It then picks the radios, the key text and
        /// the status message by information.Licensed and information.LicenseType. It runs from the
        /// constructors and again after online verification, so it must tolerate being called on a
        /// form that is already populated.
        /// </summary>
        private void SetupForm(Licensing.LicenseManager.InformationPack information)
        {
            this.tb_Name.Text = information.Name;
            this.tb_CompanyName.Text = information.Company;
            this.tb_Phone.Text = information.Phone;
            this.tb_Email.Text = information.Email;

            string message = string.Empty;
            string reason = string.Empty;
            bool error = false;

            // In remote mode the local registry and license check are skipped, so reason stays
            // empty and error stays false for the rest of the method.
            if (RemoteActivationMode)
            {

            }
            else
            {
                // Reload from the registry before the forced check so that ForceLicenseCheck
                // evaluates the stored values. Its reason output becomes the status text for
                // several license types below.
                Licensing.LicenseManagerStatic.LoadLicensingFromRegistry();

                Licensing.LicenseManagerStatic.ForceLicenseCheck(out reason, out error);
            }

            // An error only triggers a notice; the method still goes on to populate the form.
            if (error)
            {
                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("There was an error trying to get activation information." + Environment.NewLine + Environment.NewLine + "Please reboot the computer and try again. Contact LORSATO for further support.");
            }


            // Branches on the pack's Licensed flag, not the static manager's. A pack passed in by
            // a caller can therefore disagree with the check just run above.
            if(information.Licensed)
            {
                // Any exception inside the switch is swallowed, and the label then shows whatever
                // message had been built before the throw.
                try
                {
                    message = "OPC Expert is fully functional and licensed on this computer";
                    message += Environment.NewLine;

                    switch (information.LicenseType)
                    {
                        case Licensing.LicenseManager.eLicenseType.Single:

                            // The key is shown in the pack's user-friendly form rather than the
                            // raw stored key.
                            this.rbtn_UserHasKey.Checked = true;
                            this.tb_ActivationKey.Text = information.GetUserFriendlyActivationCode();

                            message += "OPC Expert is licenced to run on this computer"; break;
                        // This computer serves site licenses. The key is displayed, and the local
                        // site license server on localhost is probed over OPC UA.
                        case Licensing.LicenseManager.eLicenseType.SiteServer:

                            this.rbtn_UserHasKey.Checked = true;
                            this.tb_ActivationKey.Text = information.GetUserFriendlyActivationCode();
                            message += "OPC Expert is running as the Site License server for this site.  All OPC Experts on this network must verify with this host.";

                            ApplicationDescription _UARequestDescription1 = new ApplicationDescription();
                            _UARequestDescription1.DiscoveryUrls = new StringCollection();
                            UriBuilder uri1 = new UriBuilder("opc.tcp", "localhost", 57888, "OpcExpert");
                            _UARequestDescription1.DiscoveryUrls.Add(uri1.ToString());
                            _UARequestDescription1.ApplicationName = new LocalizedText("UA Server");

                            var server = new Resources.UAServer(new Resources.EComputer(null, this.tb_HostnameSiteLicense.Text),
                                                                _UARequestDescription1);
                            // Connect is expected to set Connected rather than throw. When
                            // unreachable, the failure is logged and the case ends with the
                            // success message unchanged.
                            server.Connect();

                            if (!server.Connected)
                            {
                                Debugging.LogTrace.WriteError($"Unable to reach the site license server for license verification: {server.Url}");
                                break;
                            }
                            // for license key verification use mac address instead of host name
                            var mac = Resources.EComputer.GetMacAddress();

                            var quiterror = false;
                            var result = new List<object>();
                            try
                            {
                                // OPC UA Session.Call invokes the SiteLicensed method on the
                                // _ExpertSystem object with this computer's MAC address as the
                                // only input and returns the output arguments. Exactly three
                                // outputs are expected, read below as license status, expiry
                                // status and a status text.
                                result = ((server.Pointer as Session)?.Call(new NodeId("ns=2;s=_System->_ExpertSystem"), new NodeId("ns=2;s=_System->_ExpertSystem.SiteLicensed"), mac) as List<object>);
                                if (result.Count != 3)
                                {
                                    Debugging.LogTrace.WriteError($"Unable to verify the site license: {server.Url}");
                                    quiterror = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                quiterror = true;
                                Debugging.LogTrace.WriteError($"Please contact LORSATO. Unable to verify the site license: {server.Url}. Exception: {ex.Message}");
                            }

                            // Only a three-output reply reaches parsing. A reply with any other
                            // count, or one that threw, has already been logged.
                            if (!quiterror)
                            {
                                try
                                {
                                    var licenseStatus = result[0];
                                    var expireStatus = result[1];
                                    var statusMessage = result[2];

                                    // Takes the second '.'-separated piece of the status text. For
                                    // example "Licensed. Expires soon. OK" yields " Expires soon".
                                    // A text without a '.' has only one piece, so parts[1] throws
                                    // and the inner catch logs it.
                                    var parts = statusMessage.ToString().Split('.');
                                    var part = parts[1].ToString();
                                    statusMessage += part;
                                }
                                catch (Exception ex)
                                {
                                    LogTrace.WriteError(@"22120720 - There was an error checking the site licence. Exception: " + ex.Message);
                                    break;
                                }
                            }
                            break;
                        // Process and Plugin licenses append the reason from ForceLicenseCheck; in
                        // remote mode that reason is empty.
                        case Licensing.LicenseManager.eLicenseType.Process: message += reason; break;
                        case Licensing.LicenseManager.eLicenseType.Plugin: message += reason; break;
                        // This computer is a site client. The form shows the host it was
                        // registered with, then asks that host to confirm the license for this MAC
                        // address.
                        case Licensing.LicenseManager.eLicenseType.SiteClient:

                            this.rb_sitelicense.Checked = true;
                            this.tb_HostnameSiteLicense.Text = Licensing.LicenseManagerStatic.SiteLicenseHost;

                            ApplicationDescription _UARequestDescription = new ApplicationDescription();

                            // An empty host, or one Uri.CheckHostName cannot classify (for example
                            // "bad host!"), is flagged instead of contacted. DialogResult None
                            // keeps the dialog open if this runs while it is showing.
                            if (this.tb_HostnameSiteLicense.Text.Trim() == "" || Uri.CheckHostName(this.tb_HostnameSiteLicense.Text) == UriHostNameType.Unknown)
                            {
                                this.DialogResult = DialogResult.None;
                                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a valid site license Computer.");
                                this.tb_HostnameSiteLicense.Focus();
                                this.m_Error.SetError(this.tb_HostnameSiteLicense, "Please enter a valid site license Computer");
                                // Replacing message drops the "fully functional" prefix, so the
                                // label shows only the license check's reason.
                                message = reason;
                                break;
                            }

                            _UARequestDescription.DiscoveryUrls = new StringCollection();
                            UriBuilder uri2 = new UriBuilder("opc.tcp", tb_HostnameSiteLicense.Text, 57888, "OpcExpert");
                            _UARequestDescription.DiscoveryUrls.Add(uri2.ToString());
                            _UARequestDescription.ApplicationName = new LocalizedText("UA Server");

                            var clientServer = new Resources.UAServer(new Resources.EComputer(null, tb_HostnameSiteLicense.Text),
                                                                _UARequestDescription);
                            clientServer.Connect();

                            if (!clientServer.Connected)
                            {
                                Debugging.LogTrace.WriteError($"Unable to reach the site license server for license verification: {clientServer.Url}");
                                // An unreachable server also replaces message with the reason. A
                                // client whose server is down therefore never shows the licensed
                                // text.
                                message = reason;
                                break;
                            }
                            // for license key verification use mac address instead of host name
                            var clientMac = Resources.EComputer.GetMacAddress();
                            try
                            {
                                // Same method call as the server branch, but the result is kept as
                                // the returned output list itself.
                                var clientResult = ((clientServer.Pointer as Session)?.Call(new NodeId("ns=2;s=_System->_ExpertSystem"), new NodeId("ns=2;s=_System->_ExpertSystem.SiteLicensed"), clientMac));
                                if (clientResult.Count != 3)
                                {
                                    Debugging.LogTrace.WriteError($"Unable to verify the site license: {clientServer.Url}");
                                    message = reason;
                                    break;
                                }

                                var licenseStatus = clientResult[0];
                                var expireStatus = clientResult[1];
                                var statusMessage = clientResult[2].ToString();
                                var part = statusMessage.Split('.');
                                // Success text: the fixed client sentence naming the host,
                                // followed by the second sentence of the server's status text.
                                // Fewer than two '.' pieces throws and is caught below.
                                message = message + "OPC Expert is running as a Site Client computer.  This copy of OPC Expert verifies it is licensed with the " + Licensing.LicenseManagerStatic.SiteLicenseHost+ " computer. ";
                                message += part[1];
                            }
                            catch (Exception ex)
                            {
                                Debugging.LogTrace.WriteError($"Please contact LORSATO. Unable to verify the site license: {clientServer.Url}. Exception: {ex.Message}");
                                message = reason;
                                break;
                            }
                            break;
                        // Online licensing. The built-in website option is chosen when the stored
                        // server and the built-in host contain each other in either direction. A
                        // stored value with a scheme or path around the host therefore still
                        // matches, and an empty stored value also matches because every string
                        // contains "". Any other value selects the custom computer option and is
                        // copied into its box.
                        case Licensing.LicenseManager.eLicenseType.RestApiSiteServer:
                            string restServer = information.RestApiServer;

                            if (restServer.Contains("www.productsite.example") || "www.productsite.example".Contains(restServer))
                            {
                                this.rb_www_opcexpert_com.Checked = true;
                                this.rb_online_computer.Checked = false;
                                this.tb_online_licensing_computer.Text = "www.productsite.example";
                            }
                            else
                            {
                                this.rb_www_opcexpert_com.Checked = false;
                                this.rb_online_computer.Checked = true;
                                this.tb_online_licensing_computer.Text = restServer;
                            }

                            this.tb_ActivationKey.Text = information.GetUserFriendlyActivationCode();
                            this.tb_purchase_code.Text = information.PurchaseCode;
                            // Checked last, so its handler runs after the host radios are set; it
                            // clears the other options and enables the online group box.
                            this.rb_online_licensing.Checked = true;
                            break;
                    }
                }
                catch (Exception)
                {

                }
            }
            else
            {
                //licensing found in file
                if (!string.IsNullOrEmpty(information.LicenseKey))
                {
                    // The expired notice is overwritten by the reason in the SiteServer,
                    // SiteClient and Single cases. It survives only for RestApiSiteServer and
                    // Process.
                    if (Licensing.LicenseManagerStatic.LicenseExpired)   
                    {
                        message = "This copy of OPC Expert has an expired license.";
                    }

                    switch (information.LicenseType)
                    {
                        // A stored but failing site server key. The key is shown regrouped, and
                        // the box is flagged as wrong.
                        case Licensing.LicenseManager.eLicenseType.SiteServer:
                            this.rbtn_UserHasKey.Checked = true;
                            string skey = "";
                            // Regrouping: strip dashes, then insert a dash before every fourth
                            // character and upper-case. For example "abcd-efgh12" becomes
                            // "abcdefgh12" and then "ABCD-EFGH-12". The loop works on any length;
                            // an empty key gives an empty box.
                            string sfkey = information.LicenseKey;
                            sfkey = sfkey.Replace("-", "");
                            for (int i = 0; i < sfkey.Length; i++)
                            {
                                // i > 0 prevents a leading dash; i % 4 == 0 places dashes before
                                // characters 4, 8, 12 and so on.
                                if (i > 0 && (i) % 4 == 0)
                                    skey += @"-";
                                skey += sfkey[i].ToString();
                            }
                            this.tb_ActivationKey.Text = skey.ToUpper();
                            message = reason;
                            this.m_Error.SetError(this.tb_ActivationKey, "The site license key is incorrect!  Unregister OPC Expert and generate a new site license activation file.");
                            break;
                        // The failing site client shows its registered host, and the same reason
                        // text is used both as the label and as the error tooltip on the host box.
                        case Licensing.LicenseManager.eLicenseType.SiteClient:
                            this.rb_sitelicense.Checked = true;
                            this.tb_HostnameSiteLicense.Text = Licensing.LicenseManagerStatic.SiteLicenseHost;
                            message = reason;
                            this.m_Error.SetError(this.tb_HostnameSiteLicense, message);
                            break;
                        // Same regrouping as the site server case, with the single-computer error
                        // text.
                        case Licensing.LicenseManager.eLicenseType.Single:
                            this.rbtn_UserHasKey.Checked = true;
                            string key = "";
                            string fkey = information.LicenseKey;
                            fkey = fkey.Replace("-", "");
                            for (int i = 0; i < fkey.Length; i++)
                            {
                                if (i > 0 && (i) % 4 == 0)
                                    key += @"-";
                                key += fkey[i].ToString();
                            }
                            this.tb_ActivationKey.Text = key.ToUpper();
                            message = reason;
                            this.m_Error.SetError(this.tb_ActivationKey, "The activation key is incorrect!  Unregister OPC Expert and generate a new activation file.");
                            break;

                        // Same server selection as the licensed online case, but the online radio
                        // is checked first and the host radios afterwards.
                        case Licensing.LicenseManager.eLicenseType.RestApiSiteServer:
                            this.rb_online_licensing.Checked = true;
                            this.tb_purchase_code.Text = information.PurchaseCode;
                            this.tb_ActivationKey.Text = information.GetUserFriendlyActivationCode();

                            string restServer = information.RestApiServer;

                            if (restServer.Contains("www.productsite.example") || "www.productsite.example".Contains(restServer))
                            {
                                this.rb_www_opcexpert_com.Checked = true;
                                this.rb_online_computer.Checked = false;
                                this.tb_online_licensing_computer.Text = "www.productsite.example";
                            }
                            else
                            {
                                this.rb_www_opcexpert_com.Checked = false;
                                this.rb_online_computer.Checked = true;
                                this.tb_online_licensing_computer.Text = restServer;
                            }
                            break;

                        // A stored Process license leaves message as set above: the expired
                        // notice, or empty.
                        case Licensing.LicenseManager.eLicenseType.Process: break;
                    }
                }
                //no licensing 
                else
                {
                    // No stored key at all.
                    message = "This copy of OPC Expert is NOT activated.  OPC Expert is licensed to storage media.  Select the appropriate option below to activate OPC Expert and enable all features.";

                    // For an online license type, the site option is checked first and then the
                    // online option. The online handler runs last and clears the site radio, but
                    // the server name remains in the site host box.
                    if(information.LicenseType == Licensing.LicenseManager.eLicenseType.RestApiSiteServer)
                    {
                        //default to site license and license server
                        this.rb_sitelicense.Checked = true;
                        this.tb_HostnameSiteLicense.Text = information.RestApiServer;
                        this.rb_online_licensing.Checked = true;
                    }
                    else if (System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + @"\OPC Expert Activation.txt"))
                    {
                        this.rbtn_UserHasNoKey.Checked = false;
                        this.rbtn_UserHasKey.Checked = true;
                    }
                    else
                    {
                        this.rbtn_UserHasKey.Checked = false;
                        this.rbtn_UserHasNoKey.Checked = true;
                    }
                }
            }

            // Single write of the status label. Branches that never assign message leave it empty,
            // which blanks the label.
            this.lbl_Message.Text = message;
        }

        /// <summary>
        /// Earlier variant of SetupForm that reads every value from the static license manager
        /// instead of a pack. It always reloads from the registry, formats keys from the raw stored
        /// LicenseKey, and has no online licensing case. Its site server and client probes follow
        /// the same steps as SetupForm.
        /// </summary>
        private void SetupFormOLD(Licensing.LicenseManager.InformationPack information)
        {
            
            this.tb_Name.Text = information.Name;
            this.tb_CompanyName.Text = information.Company;
            this.tb_Phone.Text = information.Phone;
            this.tb_Email.Text = information.Email;

            string message = null;
            string reason;
            bool error = false;

            Licensing.LicenseManagerStatic.LoadLicensingFromRegistry();

            Licensing.LicenseManagerStatic.ForceLicenseCheck(out reason, out error);
            if (error)
            {
                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("There was an error trying to get activation information." + Environment.NewLine + Environment.NewLine + "Please reboot the computer and try again. Contact LORSATO for further support.");
            }

            if (Licensing.LicenseManagerStatic.Licensed)
            {
                message = "OPC Expert is fully functional and licensed on this computer";
                message += Environment.NewLine;

                switch (Licensing.LicenseManagerStatic.LicenseType)
                {
                    case Licensing.LicenseManager.eLicenseType.Single:

                        this.rbtn_UserHasKey.Checked = true;
                        string key = "";
                        string fkey = Licensing.LicenseManagerStatic.Information.LicenseKey;
                        fkey = fkey.Replace("-", "");
                        for (int i = 0; i < fkey.Length; i++)
                        {
                            if (i > 0 && (i) % 4 == 0)
                                key += @"-";
                            key += fkey[i].ToString();
                        }
                        this.tb_ActivationKey.Text = key.ToUpper();
                        message += "OPC Expert is licenced to run on this computer"; break;
                    case Licensing.LicenseManager.eLicenseType.SiteServer:

                        this.rbtn_UserHasKey.Checked = true;
                        string skey = "";
                        string sfkey = Licensing.LicenseManagerStatic.Information.LicenseKey;
                        sfkey = sfkey.Replace("-", "");
                        for (int i = 0; i < sfkey.Length; i++)
                        {
                            if (i > 0 && (i) % 4 == 0)
                                skey += @"-";
                            skey += sfkey[i].ToString();
                        }
                        this.tb_ActivationKey.Text = skey.ToUpper();
                        message += "OPC Expert is running as the Site License server for this site.  All OPC Experts on this network must verify with  this host.";

                        ApplicationDescription _UARequestDescription = new ApplicationDescription();
                        UriBuilder uri = new UriBuilder("opc.tcp", "localhost", 57888, "OpcExpert");
                        _UARequestDescription.DiscoveryUrls = new StringCollection();
                        _UARequestDescription.DiscoveryUrls.Add(uri.ToString());
                        _UARequestDescription.ApplicationName = new LocalizedText("UA Server");

                        var server = new Resources.UAServer(new Resources.EComputer(null, tb_HostnameSiteLicense.Text), _UARequestDescription);
                        server.Connect();

                        if (!server.Connected)
                        {
                            Debugging.LogTrace.WriteError($"Unable to reach the site license server for license verification: {server.Url}");
                            break;
                        }
                        // for license key verification use mac address instead of host name
                        var mac = Resources.EComputer.GetMacAddress();

                        var quiterror = false;
                        var result = new List<object>();
                        try
                        {
                            result = ((server.Pointer as Session)?.Call(new NodeId("ns=2;s=_System->_ExpertSystem"), new NodeId("ns=2;s=_System->_ExpertSystem.SiteLicensed"), mac) as List<object>);
                            if (result.Count != 3)
                            {
                                Debugging.LogTrace.WriteError($"Unable to verify the site license: {server.Url}");
                                quiterror = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            quiterror = true;
                            Debugging.LogTrace.WriteError($"Please contact LORSATO. Unable to verify the site license: {server.Url}. Exception: {ex.Message}");
                        }

                        if (!quiterror)
                        {
                            try
                            {
                                var licenseStatus = result[0];
                                var expireStatus = result[1];
                                var statusMessage = result[2];

                                var parts = statusMessage.ToString().Split('.');
                                var part = parts[1].ToString();
                                // Here the second piece of the server's status text is appended to
                                // the label message.
                                message += part;
                            }
                            catch (Exception ex)
                            {
                                Debugging.LogTrace.WriteError($"22120720 - There was an error checking the site licence. Exception: {ex.Message}");
                                break;
                            }
                        }
                        break;
                    case Licensing.LicenseManager.eLicenseType.Process: message += reason; break;
                    case Licensing.LicenseManager.eLicenseType.Plugin: message += reason; break;
                    case Licensing.LicenseManager.eLicenseType.SiteClient:

                        this.rb_sitelicense.Checked = true;
                        this.tb_HostnameSiteLicense.Text = Licensing.LicenseManagerStatic.SiteLicenseHost;

                        ApplicationDescription _UARequestDescription1 = new ApplicationDescription();
                        
                        if (this.tb_HostnameSiteLicense.Text.Trim() == "" || Uri.CheckHostName(this.tb_HostnameSiteLicense.Text) == UriHostNameType.Unknown)
                        {
                            this.DialogResult = DialogResult.None;
                            CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a valid site license Computer.");
                            this.tb_HostnameSiteLicense.Focus();
                            this.m_Error.SetError(this.tb_HostnameSiteLicense, "Please enter a valid site license Computer");
                            message = reason;
                            break;
                        }

                        _UARequestDescription1.DiscoveryUrls = new StringCollection();
                        UriBuilder uri1 = new UriBuilder("opc.tcp", tb_HostnameSiteLicense.Text, 57888, "OpcExpert");
                        _UARequestDescription1.DiscoveryUrls.Add(uri1.ToString());
                        _UARequestDescription1.ApplicationName = new LocalizedText("UA Server");

                        var clientServer = new Resources.UAServer(new Resources.EComputer(null, tb_HostnameSiteLicense.Text),
                                                            _UARequestDescription1);
                        clientServer.Connect();

                        if (!clientServer.Connected)
                        {
                            Debugging.LogTrace.WriteError($"Unable to reach the site license server for license verification: {clientServer.Url}");
                            message = reason;
                            break;
                        }
                        // for license key verification use mac address instead of host name
                        var newmac = Resources.EComputer.GetMacAddress();
                        try
                        {
                            var clientResult = ((clientServer.Pointer as Session)?.Call(new NodeId("ns=2;s=_System->_ExpertSystem"), new NodeId("ns=2;s=_System->_ExpertSystem.SiteLicensed"), newmac));
                            if (clientResult.Count != 3)
                            {
                                Debugging.LogTrace.WriteError($"Unable to verify the site license: {clientServer.Url}");
                                message = reason;
                                break;
                            }

                            var licenseStatus = clientResult[0];
                            var expireStatus = clientResult[1];
                            var statusMessage = clientResult[2].ToString();
                            var part = statusMessage.Split('.');
                            message = message + "OPC Expert is running as a Site Client computer.  This copy of OPC Expert verifies it is licensed with the " + Licensing.LicenseManagerStatic.SiteLicenseHost + " computer. ";
                            message += part[1];
                        }
                        catch (Exception ex)
                        {
                            Debugging.LogTrace.WriteError($"Please contact LORSATO. Unable to verify the site license: {clientServer.Url}. Exception: {ex.Message}");
                            message = reason;
                            break;
                        }
                        break;
                }
            }
            else
            {
                
                //licensing found in file
                if (!string.IsNullOrEmpty(Licensing.LicenseManagerStatic.Information.LicenseKey))
                {
                    switch (Licensing.LicenseManagerStatic.LicenseType)
                    {
                        case Licensing.LicenseManager.eLicenseType.SiteServer:
                            this.rbtn_UserHasKey.Checked = true;
                            string skey = "";
                            string sfkey = Licensing.LicenseManagerStatic.Information.LicenseKey;
                            sfkey = sfkey.Replace("-", "");
                            for (int i = 0; i < sfkey.Length; i++)
                            {
                                if (i > 0 && (i) % 4 == 0)
                                    skey += @"-";
                                skey += sfkey[i].ToString();
                            }
                            this.tb_ActivationKey.Text = skey.ToUpper();
                            message = reason;
                            this.m_Error.SetError(this.tb_ActivationKey, "The site license key is incorrect!  Unregister OPC Expert and generate a new site license activation file.");
                            break;
                        case Licensing.LicenseManager.eLicenseType.SiteClient:
                            this.rb_sitelicense.Checked = true;
                            this.tb_HostnameSiteLicense.Text = Licensing.LicenseManagerStatic.SiteLicenseHost;
                            message = reason;
                            this.m_Error.SetError(this.tb_HostnameSiteLicense, message);
                            break;
                        case Licensing.LicenseManager.eLicenseType.Single:
                            this.rbtn_UserHasKey.Checked = true;
                            string key = "";
                            string fkey = Licensing.LicenseManagerStatic.Information.LicenseKey;
                            fkey = fkey.Replace("-", "");
                            for (int i = 0; i < fkey.Length; i++)
                            {
                                if (i > 0 && (i) % 4 == 0)
                                    key += @"-";
                                key += fkey[i].ToString();
                            }
                            this.tb_ActivationKey.Text = key.ToUpper();
                            message = reason;
                            this.m_Error.SetError(this.tb_ActivationKey, "The activation key is incorrect!  Unregister OPC Expert and generate a new activation file.");
                            break;
                        case Licensing.LicenseManager.eLicenseType.Process: break;
                        case Licensing.LicenseManager.eLicenseType.Plugin: break;
                    }
                }
                //no licensing 
                else
                {
                    message = "This copy of OPC Expert is NOT activated.  OPC Expert is licensed to storage media.  Select the appropriate option below to activate OPC Expert and enable all features.";

                    if (System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + @"\OPC Expert Activation.txt"))
                    {
                        this.rbtn_UserHasNoKey.Checked = false;
                        this.rbtn_UserHasKey.Checked = true;
                    }
                    else
                    {
                        this.rbtn_UserHasKey.Checked = false;
                        this.rbtn_UserHasNoKey.Checked = true;
                    }
                }
            }

            this.lbl_Message.Text = message;
        }

        /// <summary>
        /// Redraws the form from a given manager instead of the static one; Verify License uses it
        /// for plain keys. ForceLicenseCheck's return value chooses the licensed or failing branch.
        /// The error dialog appears only in the failing branch. The licensed site client case just
        /// reports its host without contacting it.
        /// </summary>
        private void CheckSetUP(Licensing.LicenseManager licensemanager)
        {
            string message = null;

            // The reason output feeds the Process, Plugin and failing-branch messages; error only
            // triggers the notice in the else branch.
            if (licensemanager.ForceLicenseCheck(out string reason, out bool error))
            {
                message = "OPC Expert is fully functional and licensed on this computer";
                message += Environment.NewLine;

                switch (licensemanager.LicenseType)
                {
                    case Licensing.LicenseManager.eLicenseType.Single:

                        this.rbtn_UserHasKey.Checked = true;
                        string key = "";
                        string fkey = licensemanager.Information.LicenseKey;
                        fkey = fkey.Replace("-", "");
                        for (int i = 0; i < fkey.Length; i++)
                        {
                            if (i > 0 && (i) % 4 == 0)
                                key += @"-";
                            key += fkey[i].ToString();
                        }
                        this.tb_ActivationKey.Text = key.ToUpper();
                        message += "OPC Expert is licenced to run on this computer"; break;
                    case Licensing.LicenseManager.eLicenseType.SiteServer:

                        this.rbtn_UserHasKey.Checked = true;
                        string skey = "";
                        string sfkey = licensemanager.Information.LicenseKey;
                        sfkey = sfkey.Replace("-", "");
                        for (int i = 0; i < sfkey.Length; i++)
                        {
                            if (i > 0 && (i) % 4 == 0)
                                skey += @"-";
                            skey += sfkey[i].ToString();
                        }
                        this.tb_ActivationKey.Text = skey.ToUpper();
                        message += "OPC Expert is running as the Site License server for this site.  All OPC Experts on this network must verify with  this host.";
                        break;
                    case Licensing.LicenseManager.eLicenseType.Process: message += reason; break;
                    case Licensing.LicenseManager.eLicenseType.Plugin: message += reason; break;
                    case Licensing.LicenseManager.eLicenseType.SiteClient:
                        this.rb_sitelicense.Checked = true;
                        this.tb_HostnameSiteLicense.Text = licensemanager.SiteLicenseHost;
                        message += "OPC Expert is running as a Site Client computer.  This copy of OPC Expert verifies it is licensed with the " + licensemanager.SiteLicenseHost + " computer."; break;
                }
            }
            else
            {
                if (error)
                {
                    CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("There was an error trying to get activation information."+Environment.NewLine+Environment.NewLine+"Please reboot the computer and try again. Contact LORSATO for further support.");
                }
                //licensing found in file
                if (!string.IsNullOrEmpty(licensemanager.Information.LicenseKey))
                {
                    switch (licensemanager.LicenseType)
                    {
                        case Licensing.LicenseManager.eLicenseType.SiteServer:
                            this.rbtn_UserHasKey.Checked = true;
                            string skey = "";
                            string sfkey = licensemanager.Information.LicenseKey;
                            sfkey = sfkey.Replace("-", "");
                            for (int i = 0; i < sfkey.Length; i++)
                            {
                                if (i > 0 && (i) % 4 == 0)
                                    skey += @"-";
                                skey += sfkey[i].ToString();
                            }
                            this.tb_ActivationKey.Text = skey.ToUpper();
                            message = reason;
                            this.m_Error.SetError(this.tb_ActivationKey, "The site license key is incorrect!  Unregister OPC Expert and generate a new site license activation file.");
                            break;
                        case Licensing.LicenseManager.eLicenseType.SiteClient:
                            this.rb_sitelicense.Checked = true;
                            this.tb_HostnameSiteLicense.Text = licensemanager.SiteLicenseHost;
                            message = reason;
                            this.m_Error.SetError(this.tb_HostnameSiteLicense, message);
                            break;
                        case Licensing.LicenseManager.eLicenseType.Single:
                            this.rbtn_UserHasKey.Checked = true;
                            string key = "";
                            string fkey = licensemanager.Information.LicenseKey;
                            fkey = fkey.Replace("-", "");
                            for (int i = 0; i < fkey.Length; i++)
                            {
                                if (i > 0 && (i) % 4 == 0)
                                    key += @"-";
                                key += fkey[i].ToString();
                            }
                            this.tb_ActivationKey.Text = key.ToUpper();
                            message = reason;
                            this.m_Error.SetError(this.tb_ActivationKey, "The activation key is incorrect!  Unregister OPC Expert and generate a new activation file.");
                            break;
                        case Licensing.LicenseManager.eLicenseType.Process: break;
                        case Licensing.LicenseManager.eLicenseType.Plugin: break;
                    }
                }
                //no licensing 
                else
                {
                    // Same file-based preselection as SetupForm, with a shorter "not activated"
                    // wording.
                    message = "This copy of OPC Expert is NOT activated. Select the appropriate option below to activate OPC Expert and enable all features.";

                    if (System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + @"\OPC Expert Activation.txt"))
                    {
                        this.rbtn_UserHasNoKey.Checked = false;
                        this.rbtn_UserHasKey.Checked = true;
                    }
                    else
                    {
                        this.rbtn_UserHasKey.Checked = false;
                        this.rbtn_UserHasNoKey.Checked = true;
                    }
                }
            }

            this.lbl_Message.Text = message;
        }

        /// <summary>
        /// Shows the QR dialog for an existing request. First it merges the current contact boxes
        /// (placeholder text removed) into that request through
        /// SetActivationInformationWithExisitingEAF.
        /// </summary>
        private void DisplayQRDialog(string eaf)
        {
            // The instructions give the request file's path as the current directory, matching
            // where btn_OK_Click writes it through a relative path.
            string message = Environment.NewLine + Environment.NewLine + "Submit OPC Expert activation request using either of the methods below:" + Environment.NewLine +
                                  "\nInternet submission: Use a mobile phone camera to submit QR code below" +
                                  Environment.NewLine + "\nEmail submission: Email file below to info@productsite.example" +
                                  Environment.NewLine + Environment.NewLine + System.IO.Directory.GetCurrentDirectory() + @"\OPC Expert Activation.eaf" +

                                  "\n\n" + "Video demonstration available at https://productsite.example/support/activation-video";

            var name = tb_Name.GetTextNotPlaceHolder();
            var company = tb_CompanyName.GetTextNotPlaceHolder();
            var phone = tb_Phone.GetTextNotPlaceHolder();
            var email = tb_Email.GetTextNotPlaceHolder();
            eaf = Licensing.LicenseManagerStatic.SetActivationInformationWithExisitingEAF(name, company, phone, email, eaf);

            DisplayQRDialog(eaf, message);
        }

        /// <summary>
        /// Turns request text into a submission URI and shows it as a QR code. The URI goes to the
        /// debug output only while a debugger is attached.
        /// </summary>
        private void DisplayQRDialog(string s, string message)
        {
            var url = Licensing.ActivationAPI.CreateEafSubmissionUri(s);

            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debug.WriteLine(url);

            QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
            // ECC level H is the highest QR error-correction level; it recovers about 30% of the
            // codewords, at the cost of a larger symbol for the same URI.
            QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCoder.QRCodeGenerator.ECCLevel.H);
            QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
            // Draws each QR module 4 pixels wide, so the bitmap grows with the length of the URI.
            System.Drawing.Bitmap qrCodeImage = qrCode.GetGraphic(4);

            // Shows the instructions with the QR image and the application icon, owned by this
            // form.
            CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(message, "OPC Expert Activation",this, qrCodeImage, global::OPCExpert.Properties.Resources.OpcExpert);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the O_K the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            //verify everything is correct
            if (RemoteActivationMode)
            {
                // Remote mode: the request option shows the QR for the supplied EAF, and the key
                // option just normalises the key. Neither performs contact validation, and both
                // fall through to fill NewPack and return OK.
                if (this.rbtn_UserHasNoKey.Checked)
                {
                    DisplayQRDialog(EAF);
                }
                else if (this.HasActivationKey)
                {
                    // Upper-casing matches the upper-case form that the regrouping in SetupForm
                    // displays.
                    this.tb_ActivationKey.Text = this.tb_ActivationKey.Text.ToUpper();
                    this.m_Error.Clear();
                }
            }
            else
            {
                // Local mode normalises the key and clears old error marks before any branch
                // validates.
                this.tb_ActivationKey.Text = this.tb_ActivationKey.Text.ToUpper();
                this.m_Error.Clear();

                if (this.rbtn_UserHasNoKey.Checked)
                {
                    // Each required field is checked with placeholder text removed, in the order
                    // name, company, email, phone. The first empty one stops OK without changing
                    // DialogResult.
                    if (this.tb_Name.GetTextNotPlaceHolder().Trim() == "")
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter your name.");
                        return;
                    }
                    if (this.tb_CompanyName.GetTextNotPlaceHolder().Trim() == "")
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a company name.");
                        return;
                    }
                    if (this.tb_Email.GetTextNotPlaceHolder().Trim() == "")
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a valid e-mail.");
                        return;
                    }
                    if (this.tb_Phone.GetTextNotPlaceHolder().Trim() == "")
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a phone number.");
                        return;
                    }

                    // Second pass: each field may hold only characters up to '\x7f' (127). For
                    // example 'é' (233) fails. The loop does not stop early, but the flag result
                    // is the same.
                    bool canncont = false;

                    string ttemp = this.tb_Name.GetTextNotPlaceHolder().Trim();
                    foreach (char p in ttemp)
                    {
                        if (p > '\x7f')
                        {
                            canncont = true;
                        }
                    }

                    if (canncont)
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Name can only have numbers and letters.");
                        this.tb_Name.Focus();
                        return;
                    }

                    canncont = false;

                    string ctemp = this.tb_CompanyName.GetTextNotPlaceHolder().Trim();
                    foreach (char p in ctemp)
                    {
                        if (p > '\x7f')
                        {
                            canncont = true;
                        }
                    }

                    if (canncont)
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Company Name can only have numbers and letters.");
                        this.tb_CompanyName.Focus();
                        return;
                    }

                    canncont = false;

                    string etemp = this.tb_Email.GetTextNotPlaceHolder().Trim();
                    foreach (char p in etemp)
                    {
                        if (p > '\x7f')
                        {
                            canncont = true;
                        }
                    }

                    if (canncont)
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Email can only have numbers and letters.");
                        this.tb_Email.Focus();
                        return;
                    }

                    canncont = false;

                    string ptemp = this.tb_Phone.GetTextNotPlaceHolder().Trim();
                    foreach (char p in ptemp)
                    {
                        if (p > '\x7f')
                        {
                            canncont = true;
                        }
                    }

                    if (canncont)
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Phone can only have numbers.");
                        this.tb_Phone.Focus();
                        return;
                    }

                    // Builds the activation request from the raw box texts, the program version
                    // and the USB flag. The returned text is both written to disk and encoded in
                    // the QR code.
                    string version = Program.Version;
                    string messge;
                    try
                    {
                        messge = Licensing.LicenseManagerStatic.SetActivationInformation(this.tb_Name.Text, this.tb_CompanyName.Text, this.tb_Phone.Text, this.tb_Email.Text, version, this.cb_USB.Checked, null, null);
                    }
                    catch (Exception ex)
                    {
                        // A failed request build stops OK entirely, so the dialog stays open.
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Failed to find activation information. Exception: " + ex.Message);
                        return;
                    }

                    try
                    {
                        string instructions;
                        // Creates or overwrites the request file in the current directory;
                        // FileShare.Read lets other programs read it while it is being written.
                        // The using block closes the file before the QR dialog opens.
                        using (System.IO.StreamWriter w = new System.IO.StreamWriter(new System.IO.FileStream("OPC Expert Activation.eaf", System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read)))
                        {
                            w.Write(messge);
                            instructions = Environment.NewLine + Environment.NewLine + "Submit OPC Expert activation request using either of the methods below:" + Environment.NewLine +
                                  "\nInternet submission: Use a mobile phone camera to submit QR code below" +
                                  Environment.NewLine + "\nEmail submission: Email file below to info@productsite.example" +
                                  Environment.NewLine + Environment.NewLine + System.IO.Directory.GetCurrentDirectory() + @"\OPC Expert Activation.eaf" +

                                  "\n\n" + "Video demonstration available at https://productsite.example/support/activation-video";
                        }

                        // A failure writing the file is only logged: no QR dialog is shown, and OK
                        // still goes on to fill NewPack and close with OK.
                        DisplayQRDialog(messge, instructions);
                    }
                    catch (Exception ex)
                    {
                        LogTrace.WriteError("Error occurred writing to csv file." + Environment.NewLine + "Error was: " + ex.ToString());
                    }
                }
                else if (this.rbtn_UserHasKey.Checked)
                {
                    // Key entry needs a non-blank key. DialogResult None keeps the modal dialog
                    // open after this click.
                    if (this.tb_ActivationKey.Text.Trim() == "")
                    {
                        this.DialogResult = DialogResult.None;
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter an activation key.");
                        this.tb_ActivationKey.Focus();
                        this.m_Error.SetError(this.tb_ActivationKey, "Please enter an activation key");
                        return;
                    }
                }
                else if (this.rb_sitelicense.Checked)
                {
                    if (this.tb_HostnameSiteLicense.Text.Trim() == "" || Uri.CheckHostName(this.tb_HostnameSiteLicense.Text) == UriHostNameType.Unknown || this.tb_HostnameSiteLicense.Text == OPCExpert.Activation.GetLocalIPAddress() || this.tb_HostnameSiteLicense.Text.ToLower() == System.Environment.MachineName.ToLower() || this.tb_HostnameSiteLicense.Text == "127.0.0.1" || this.tb_HostnameSiteLicense.Text.ToLower() == "localhost")
                    {
                        this.DialogResult = DialogResult.None;
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a valid site license Computer.");
                        this.tb_HostnameSiteLicense.Focus();
                        this.m_Error.SetError(this.tb_HostnameSiteLicense, "Please enter a valid site license Computer");
                        return;
                    }
                }
                else if (rb_online_licensing.Checked)
                {
                    // Online licensing uses either the built-in website host or the entered
                    // computer.
                    string theHostStr = this.rb_online_computer.Checked ? this.tb_online_licensing_computer.Text : @"www.productsite.example";
                    theHostStr = theHostStr.StartsWith("http") ? theHostStr : "http://" + theHostStr;
                    Uri theHostUri = new Uri(theHostStr);

                    string s = theHostUri.Host.ToLower().Trim();
                    if (string.IsNullOrEmpty(s) || Uri.CheckHostName(s) == UriHostNameType.Unknown)
                    {
                        // An invalid online host is reported against the site host box, reusing
                        // the site license message.
                        this.DialogResult = DialogResult.None;
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a valid site license Computer.");
                        this.tb_HostnameSiteLicense.Focus();
                        this.m_Error.SetError(this.tb_HostnameSiteLicense, "Please enter a valid site license Computer");
                        return;
                    }
                }
            }

            // Reached by every path that did not return: contact fields are stored with
            // placeholder text removed.
            this.NewPack.Name = this.tb_Name.GetTextNotPlaceHolder();
            this.NewPack.Company = this.tb_CompanyName.GetTextNotPlaceHolder();
            this.NewPack.Phone = this.tb_Phone.GetTextNotPlaceHolder();
            this.NewPack.Email = this.tb_Email.GetTextNotPlaceHolder();
            this.NewPack.LicenseKey = this.LicenseKey;

            // Only the online option overrides the license type, the server and the purchase code;
            // the other options keep whatever NewPack already held for them.
            if(rb_online_licensing.Checked)
            {
                this.NewPack.RestApiServer = this.rb_www_opcexpert_com.Checked ? "www.productsite.example" : tb_online_licensing_computer.Text;
                this.NewPack.LicenseType = Licensing.LicenseManager.eLicenseType.RestApiSiteServer;
                this.NewPack.PurchaseCode = this.tb_purchase_code.Text;
            }

            // Because the request path also reaches here, generating a request closes the dialog
            // with OK once the QR dialog has been dismissed.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Handles the CheckedChanged event of the rbtn_UserHasNoKey control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void rbtn_UserHasNoKey_CheckedChanged(object sender, EventArgs e)
        {
            // The key box can be edited only when a key is not being generated.
            if (this.rbtn_UserHasNoKey.Checked)
            {
                this.tb_ActivationKey.Enabled = false;
            }
            else
            {
                this.tb_ActivationKey.Enabled = true;
            }
            // The option radios sit in different group boxes, so WinForms does not make them
            // exclusive automatically. Each handler sets the other three radios to the inverse of
            // its own state through CheckWithoutRaisingEvent.
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rbtn_UserHasKey, !this.rbtn_UserHasNoKey.Checked);
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rb_sitelicense, !this.rbtn_UserHasNoKey.Checked);
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rb_online_licensing, !this.rbtn_UserHasNoKey.Checked);

            EnableGroupBoxes();
            // The QR button is offered only while generating a request.
            this.btn_show_eaf.Visible = this.rbtn_UserHasNoKey.Checked;
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            // btn_Cancel also carries DialogResult.Cancel from the designer, so a modal caller
            // receives Cancel.
            this.Close();
        }

        private void rb_sitelicense_CheckedChanged_1(object sender, EventArgs e)
        {
            // The host box and its label follow the site radio; the key box is disabled while the
            // site option is active.
            this.label5.Enabled = this.tb_HostnameSiteLicense.Enabled = this.rb_sitelicense.Checked;
            this.tb_ActivationKey.Enabled = !this.rb_sitelicense.Checked;
            // Verify is enabled for every option except request generation.
            this.btn_VerifyLicense.Enabled = !this.rbtn_UserHasNoKey.Checked;
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rbtn_UserHasNoKey, !this.rb_sitelicense.Checked);
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rbtn_UserHasKey, !this.rb_sitelicense.Checked);
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rb_online_licensing, !this.rb_sitelicense.Checked);

            EnableGroupBoxes();
            this.btn_show_eaf.Visible = this.rbtn_UserHasNoKey.Checked;
        }

        private void rbtn_UserHasKey_CheckedChanged_1(object sender, EventArgs e)
        {
            // The key box follows this radio directly rather than the request radio.
            this.tb_ActivationKey.Enabled = this.rbtn_UserHasKey.Checked;
            this.btn_VerifyLicense.Enabled = !this.rbtn_UserHasNoKey.Checked;
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rbtn_UserHasNoKey, !this.rbtn_UserHasKey.Checked);
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rb_sitelicense, !this.rbtn_UserHasKey.Checked);
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rb_online_licensing, !this.rbtn_UserHasKey.Checked);

            EnableGroupBoxes();
            this.btn_show_eaf.Visible = this.rbtn_UserHasNoKey.Checked;
        }

        private void rb_online_licensing_CheckedChanged(object sender, EventArgs e)
        {
            // This first assignment is overridden at the end of the handler.
            this.btn_VerifyLicense.Enabled = !rbtn_UserHasNoKey.Checked;
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rbtn_UserHasKey, !this.rb_online_licensing.Checked);
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rbtn_UserHasNoKey, !this.rb_online_licensing.Checked);
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rb_sitelicense, !this.rb_online_licensing.Checked);

            EnableGroupBoxes();
            // The QR button is hidden while online licensing is selected and shown otherwise,
            // unlike the other handlers, which tie it to the request radio.
            this.btn_show_eaf.Visible = !this.rb_online_licensing.Checked;
            // Last write wins: after this handler, Verify is enabled exactly when online licensing
            // is selected.
            this.btn_VerifyLicense.Enabled = this.rb_online_licensing.Checked;
        }
        #endregion



        /// <summary>
        /// Returns the first IPv4 address that DNS resolution of this computer's host name reports,
        /// and throws when it reports none. Used to stop a site client from naming itself.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        /// <summary>
        /// Online mode saves the form into the shared license information, runs the online check
        /// and redraws the form. Other modes check a site client's host over OPC UA, or a plain key
        /// through a temporary license manager.
        /// </summary>
        private void btn_VerifyLicense_Click(object sender, EventArgs e)
        {

            if (rb_online_licensing.Checked)
            {
                // Task.Run followed by Invoke sends the whole body back to the UI thread, so
                // touching controls inside it is allowed. The task is not awaited, so the click
                // handler returns before the check runs.
                var task = System.Threading.Tasks.Task.Run(() =>
                {
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        try
                        {

                            {
                                // Disabled while the check runs; the finally block turns it back
                                // on.
                                btn_VerifyLicense.Enabled = false;

                                this.NewPack.Name = this.tb_Name.GetTextNotPlaceHolder();
                                this.NewPack.Company = this.tb_CompanyName.GetTextNotPlaceHolder();
                                this.NewPack.Phone = this.tb_Phone.GetTextNotPlaceHolder();
                                this.NewPack.Email = this.tb_Email.GetTextNotPlaceHolder();
                                this.NewPack.LicenseKey = this.LicenseKey;

                                if (rb_online_licensing.Checked)
                                {
                                    this.NewPack.RestApiServer = this.rb_www_opcexpert_com.Checked ? "www.productsite.example" : tb_online_licensing_computer.Text;
                                    this.NewPack.LicenseType = Licensing.LicenseManager.eLicenseType.RestApiSiteServer;
                                    this.NewPack.PurchaseCode = this.tb_purchase_code.Text;
                                }

                                // The form's values replace the shared license information before
                                // it is saved and checked online.
                                Licensing.LicenseManagerStatic.Information = this.NewPack;

                                Licensing.LicenseManagerStatic.SetActivationInfoStatic(Licensing.LicenseManagerStatic.Information);
                                Licensing.LicenseManagerStatic.CheckOnlineLicense(null, null);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            // Runs even when the check throws, so the form always redraws from the
                            // shared information as it stands after the attempt.
                            this.SetupForm(Licensing.LicenseManagerStatic.Information);
                            btn_VerifyLicense.Enabled = true;
                        }
                    });
                });


            }
            else
            {
                //go thorugh with licensing information
                this.tb_ActivationKey.Text = this.tb_ActivationKey.Text.ToUpper();
                // Old error marks are cleared, and Verify is disabled until the end of this
                // branch.
                this.m_Error.Clear();
                btn_VerifyLicense.Enabled = false;

                if (rb_sitelicense.Checked)
                {
                    ApplicationDescription _UARequestDescription = new ApplicationDescription();

                    // Same self-reference and host validation as OK. Setting DialogResult None
                    // here has no effect on closing, because this button has no dialog result of
                    // its own.
                    if (this.tb_HostnameSiteLicense.Text.Trim() == "" || Uri.CheckHostName(this.tb_HostnameSiteLicense.Text) == UriHostNameType.Unknown || this.tb_HostnameSiteLicense.Text == OPCExpert.Activation.GetLocalIPAddress() || this.tb_HostnameSiteLicense.Text.ToLower() == System.Environment.MachineName.ToLower() || this.tb_HostnameSiteLicense.Text == "127.0.0.1" || this.tb_HostnameSiteLicense.Text.ToLower() == "localhost")
                    {
                        this.DialogResult = DialogResult.None;
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a valid site license Computer.");
                        this.tb_HostnameSiteLicense.Focus();
                        this.m_Error.SetError(this.tb_HostnameSiteLicense, "Please enter a valid site license Computer");
                    }
                    else
                    {
                        _UARequestDescription.DiscoveryUrls = new StringCollection();
                        UriBuilder uri1 = new UriBuilder("opc.tcp", tb_HostnameSiteLicense.Text, 57888, "OpcExpert");
                        _UARequestDescription.DiscoveryUrls.Add(uri1.ToString());
                        _UARequestDescription.ApplicationName = new LocalizedText("UA Server");

                        var server = new Resources.UAServer(new Resources.EComputer(null, tb_HostnameSiteLicense.Text),
                                                            _UARequestDescription);
                        server.Connect();

                        if (!server.Connected)
                        {
                            Debugging.LogTrace.WriteError($"Unable to reach the site license server for license verification: {server.Url}");
                            CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog($"Unable to reach the site license server for license verification: {server.Url}");
                        }
                        else
                        {
                            // for license key verification use mac address instead of host name
                            var mac = Resources.EComputer.GetMacAddress();

                            IList<object> result = null;
                            bool verified = false;
                            try
                            {
                                // Asks the entered site server to confirm this computer's MAC
                                // address. Only a three-output reply counts as verified.
                                result = ((server.Pointer as Session)?.Call(new NodeId("ns=2;s=_System->_ExpertSystem"), new NodeId("ns=2;s=_System->_ExpertSystem.SiteLicensed"), mac));
                                if (result.Count != 3)
                                {
                                    Debugging.LogTrace.WriteError($"Unable to verify the site license: {server.Url}");
                                    CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog($"Unable to verify the site license: {server.Url}");
                                }
                                else
                                {
                                    verified = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                Debugging.LogTrace.WriteError($"Please contact LORSATO. Unable to verify the site license: {server.Url}. Exception: {ex.Message}");
                                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog($"Please contact LORSATO. Unable to verify the site license: {server.Url}. Exception: {ex.Message}");
                            }

                            // Shows only the server's status text, the third output. License
                            // status and expiry status are read but not displayed.
                            if (verified)
                            {
                                var licenseStatus = result[0];
                                var expireStatus = result[1];
                                var statusMessage = result[2];

                                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(statusMessage.ToString());
                            }
                        }
                    }
                }
                else
                {
                    // Temporary pack for a local key check, filled from the raw box texts; the
                    // placeholder stripping used by OK is not applied here.
                    Licensing.LicenseManager.InformationPack info = new Licensing.LicenseManager.InformationPack();
                    info.LicenseKey = this.LicenseKey;
                    info.Company = this.tb_CompanyName.Text;
                    info.Email = this.tb_Email.Text;
                    info.Name = this.tb_Name.Text;
                    info.Phone = this.tb_Phone.Text;



                    // The first argument evaluates to 3,600,000. The version passed is this
                    // assembly's version, not Program.Version.
                    Licensing.LicenseManager licensemanager1 = new Licensing.LicenseManager(60 * 60 * 1000 * 1, info, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);

                    // Redraws the form from the temporary manager's result rather than from the
                    // shared information.
                    CheckSetUP(licensemanager1);
                }

                // Re-enabled for every path of the non-online branch, including failed validation
                // and unreachable servers.
                btn_VerifyLicense.Enabled = true;
            }
        }

        /// <summary>
        /// Wired to the site host box in the designer; its empty body leaves every keystroke
        /// accepted.
        /// </summary>
        private void tb_HostnameSiteLicense_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        /// <summary>
        /// Removes the license. If a key is shown, a confirmation dialog can clear just the box or
        /// proceed to a full removal. A site client first asks its server to release this
        /// computer's MAC address. The _RemoveLicence subscriber then deletes the local license.
        /// </summary>
        private void btn_RemoveKey_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(this.tb_ActivationKey.Text))
            {
                using (var dlg = new OPCExpert.Modals.ActivationLicenseDialog())
                {
                    var result = dlg.ShowDialog(this);
                    // Anything but OK from the confirmation dialog cancels removal entirely.
                    if (result != DialogResult.OK)
                    {
                        return;
                    }

                    // A partial removal only empties the key box; the stored license is left to
                    // the later full path.
                    if (dlg.RemoveAll == false)
                    {
                        this.tb_ActivationKey.Text = "";

                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Successfully removed OPC Expert activation key.");
                        return;
                    }
                }
            }

            // The server-side release applies only to classic site clients; online licensing,
            // selected or stored as NewPack's type, skips it.
            if (rb_sitelicense.Checked && !(rb_online_licensing.Checked || this.NewPack.LicenseType == Licensing.LicenseManager.eLicenseType.RestApiSiteServer))
            {
                ApplicationDescription _UARequestDescription = new ApplicationDescription();

                if (this.tb_HostnameSiteLicense.Text.Trim() == "" || Uri.CheckHostName(this.tb_HostnameSiteLicense.Text) == UriHostNameType.Unknown)
                {
                    this.DialogResult = DialogResult.None;
                    CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a valid site license Computer.");
                    this.tb_HostnameSiteLicense.Focus();
                    this.m_Error.SetError(this.tb_HostnameSiteLicense, "Please enter a valid site license Computer");
                    return;
                }

                _UARequestDescription.DiscoveryUrls = new StringCollection();
                UriBuilder uri1 = new UriBuilder("opc.tcp", tb_HostnameSiteLicense.Text, 57888, "OpcExpert");
                _UARequestDescription.DiscoveryUrls.Add(uri1.ToString());
                _UARequestDescription.ApplicationName = new LocalizedText("UA Server");

                var server = new Resources.UAServer(new Resources.EComputer(null, tb_HostnameSiteLicense.Text),
                                                    _UARequestDescription);
                server.Connect();

                if (!server.Connected)
                {
                    Debugging.LogTrace.WriteError($"Unable to reach the site license server for license removal: {server.Url}");

                    // Unreachable server: the user may still remove the local reference. Anything
                    // but Yes stops there.
                    if (CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog($"Unable to reach the site license server for license removal: {server.Url}. Remove client reference?", "Error", MessageBoxButtons.YesNo) != DialogResult.Yes)
                        return;
                }
                else
                {
                    // for license key verification use mac address instead of host name
                    var mac = Resources.EComputer.GetMacAddress();

                    // Calls the RemoveLicense method with the MAC address. As with verification,
                    // three outputs count as success, and only the status text is shown.
                    var result = ((server.Pointer as Session)?.Call(new NodeId("ns=2;s=_System->_ExpertSystem"), new NodeId("ns=2;s=_System->_ExpertSystem.RemoveLicense"), mac)); 
                    if (result.Count != 3)
                    {
                        Debugging.LogTrace.WriteError($"Unable to remove the site license.  Call did not succeed: {server.Url}");

                        if (CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog($"Unable to remove the site license. Call did not succeed:  {server.Url}. Remove client reference?", "Error", MessageBoxButtons.YesNo) != DialogResult.Yes)
                            return;
                    }
                    else
                    {
                        var licenseStatus = result[0];
                        var expireStatus = result[1];
                        var statusMessage = result[2];

                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog(statusMessage.ToString());
                    }
                }
            }

            // Reached after a confirmed full removal, or with no key shown. The subscriber's bool
            // picks the message.
            if (this._RemoveLicence())
            {
                this.tb_ActivationKey.Text = "";
                this.tb_HostnameSiteLicense.Text = "";

                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Successfully removed the OPC Expert licence.");
                // Setting DialogResult closes the modal dialog, so the caller sees Cancel after a
                // successful removal rather than OK.
                this.DialogResult = DialogResult.Cancel;
            }
            else
            {
                CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Failed to remove the OPC Expert licence, please check if OPC Expert is running as an administrator.");
            }
        }

        private void Activation_Load(object sender, EventArgs e)
        {
            // Re-syncs the QR button with the radio state that SetupForm chose in the constructor.
            this.btn_show_eaf.Visible = this.rbtn_UserHasNoKey.Checked;
            // Copy EAF is offered only while a debugger is attached.
            this.btn_copy_eaf.Visible = Debugger.IsAttached;

            // Placeholders use the same texts the designer put in the boxes, and
            // GetTextNotPlaceHolder is used elsewhere to read values without them.
            this.tb_Name.SetPlaceHolderFeature("Your name");
            this.tb_CompanyName.SetPlaceHolderFeature("Your company name");
            this.tb_Email.SetPlaceHolderFeature("Your email address");
            this.tb_Phone.SetPlaceHolderFeature("Your phone number");
            this.tb_purchase_code.SetPlaceHolderFeature("Your purchase code");
            // Applies the enabled state of each option's group box to match the radios chosen
            // during construction.
            EnableGroupBoxes();
        }

        /// <summary>
        /// Hex string to bytes. Each even index starts a two-digit base-16 pair, for example "0aff"
        /// gives 0x0A, 0xFF. An odd length makes the last Substring throw, and non-hex digits throw
        /// FormatException.
        /// </summary>
        static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Wired to the form, the two key radios and the key box. It reveals and checks the USB
        /// box, whose state is passed into every activation request.
        /// </summary>
        private void Activation_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {

            // Ctrl+U alone already reveals the box through the else branch. Once U, S and B are
            // all latched, any later key press re-checks it, even after the user has cleared it.
            if (e.KeyCode == Keys.U && e.Control) bU = true;
            else if (e.KeyCode == Keys.S && e.Control) bS = true;
            else if (e.KeyCode == Keys.B && e.Control) bB = true;

            if (bU && bS && bB)
            {
                cb_USB.Visible = true;
                cb_USB.Checked = true;
            }
            else if (e.Control && e.KeyCode == Keys.U)
            {
                cb_USB.Visible = true;
                cb_USB.Checked = true;
            }
        }

        /// <summary>
        /// Removes every character textcheck rejects, for example a tab in "Ann\tLee" gives
        /// "AnnLee". Writing the cleaned text raises TextChanged again, but that pass finds nothing
        /// to remove, so it stops.
        /// </summary>
        private void tb_Name_TextChanged(object sender, EventArgs e)
        {
            string dd = "";
            string ss = tb_Name.Text;
            for (int i = 0; i < ss.Length; i++)
            {
                char tt = ss[i];
                if (!this.textcheck(tt))
                    dd += tt.ToString();
            }
            if (tb_Name.Text != dd)
            {
                MessageBox.Show("Removing invalid characters.", "Invalid Characters");
                tb_Name.Text = dd;
            }
        }

        /// <summary>
        /// Same filter for the company box.
        /// </summary>
        private void tb_CompanyName_TextChanged(object sender, EventArgs e)
        {
            string dd = "";
            string ss = tb_CompanyName.Text;
            for (int i = 0; i < ss.Length; i++)
            {
                char tt = ss[i];
                if (!this.textcheck(tt))
                    dd += tt.ToString();
            }
            if (tb_CompanyName.Text != dd)
            {
                MessageBox.Show("Removing invalid characters.", "Invalid Characters");
                tb_CompanyName.Text = dd;
            }

        }

        /// <summary>
        /// Same filter for the email box.
        /// </summary>
        private void tb_Email_TextChanged(object sender, EventArgs e)
        {
            string dd = "";
            string ss = tb_Email.Text;
            for (int i = 0; i < ss.Length; i++)
            {
                char tt = ss[i];
                if (!this.textcheck(tt))
                    dd += tt.ToString();
            }
            if (tb_Email.Text != dd)
            {
                MessageBox.Show("Removing invalid characters.", "Invalid Characters");
                tb_Email.Text = dd;
            }

        }

        /// <summary>
        /// Same filter for the phone box; letters stay allowed despite the phone message in OK.
        /// </summary>
        private void tb_Phone_TextChanged(object sender, EventArgs e)
        {
            string dd = "";
            string ss = tb_Phone.Text;
            for (int i = 0; i < ss.Length; i++)
            {
                char tt = ss[i];
                if (!this.textcheck(tt))
                    dd += tt.ToString();
            }
            if (tb_Phone.Text != dd)
            {
                MessageBox.Show("Removing invalid characters.", "Invalid Characters");
                tb_Phone.Text = dd;
            }

        }

        /// <summary>
        /// Handled = true drops the key, so rejected characters never reach the box.
        /// </summary>
        private void tb_Name_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = this.textcheck(e.KeyChar);
        }

        private void tb_CompanyName_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = this.textcheck(e.KeyChar);
        }

        private void tb_Email_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = this.textcheck(e.KeyChar);
        }
        private void tb_Phone_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = this.textcheck(e.KeyChar);
        }

        /// <summary>
        /// Returns true to reject. It accepts codes 32 to 125, since the test is strict: space
        /// through '}', while '~' (126) is rejected. It also accepts backspace (8) and Ctrl+V (22),
        /// so deleting and pasting still work.
        /// </summary>
        private bool textcheck(char r)
        {
            if (r > 31 && r < '~')
                return false;
            else if (r == (char)8)
                return false;
            else if (r == (char)22)
                return false;
            else return true;
        }

        /// <summary>
        /// Each call adds another subscription on top of the designer's. Without a matching Remove,
        /// every handler then runs once per subscription.
        /// </summary>
        private void AttachRadioButtonCheckChangedHandlers()
        {
            this.rbtn_UserHasNoKey.CheckedChanged += new System.EventHandler(this.rbtn_UserHasNoKey_CheckedChanged);
            this.rbtn_UserHasKey.CheckedChanged += new System.EventHandler(this.rbtn_UserHasKey_CheckedChanged_1);
            this.rb_sitelicense.CheckedChanged += new System.EventHandler(this.rb_sitelicense_CheckedChanged_1);
        }

        /// <summary>
        /// Removes one subscription of each handler per call; removing a handler that is not
        /// attached does nothing.
        /// </summary>
        private void RemoveRadioButtonCheckChangedHandlers()
        {
            this.rbtn_UserHasNoKey.CheckedChanged -= new System.EventHandler(this.rbtn_UserHasNoKey_CheckedChanged);
            this.rbtn_UserHasKey.CheckedChanged -= new System.EventHandler(this.rbtn_UserHasKey_CheckedChanged_1);
            this.rb_sitelicense.CheckedChanged -= new System.EventHandler(this.rb_sitelicense_CheckedChanged_1);
        }

        /// <summary>
        /// Enables the contents of each option's group box according to its radio, then re-enables
        /// all four radios so that any option stays selectable.
        /// </summary>
        private void EnableGroupBoxes()
        {
            EnableGroupBox(this.rbtn_UserHasKey, this.gp_has_activation_key);
            EnableGroupBox(this.rb_sitelicense, this.gp_site_license);
            EnableGroupBox(this.rb_online_licensing, this.gb_online_licensing);
            this.rbtn_UserHasNoKey.Enabled = true;
            this.rbtn_UserHasKey.Enabled = true;
            this.rb_sitelicense.Enabled = true;
            this.rb_online_licensing.Enabled = true;
        }

        /// <summary>
        /// Every child of the box except the radio itself is enabled exactly when that radio is
        /// checked. Nested group boxes are switched as a whole, which also greys out their
        /// children.
        /// </summary>
        private void EnableGroupBox(RadioButton radio, GroupBox box)
        {
            foreach (Control v in box.Controls)
            {
                if (v == radio)
                {

                }
                else
                    v.Enabled = radio.Checked;

            }
        }

        private void btn_show_eaf_Click(object sender, EventArgs e)
        {
            try
            {
                // Remote mode shows the supplied request; local mode validates the four fields
                // like OK and then builds a fresh request.
                if (RemoteActivationMode)
                {
                    DisplayQRDialog(EAF);
                }
                else
                {
                    if (this.tb_Name.GetTextNotPlaceHolder().Trim() == "")
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter your name.");
                        return;
                    }
                    if (this.tb_CompanyName.GetTextNotPlaceHolder().Trim() == "")
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a company name.");
                        return;
                    }
                    if (this.tb_Email.GetTextNotPlaceHolder().Trim() == "")
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a valid e-mail.");
                        return;
                    }
                    if (this.tb_Phone.GetTextNotPlaceHolder().Trim() == "")
                    {
                        CommonInterfaces.Modals.CustomMessageBox.CustomShowDialog("Please enter a phone number.");
                        return;
                    }

                    // Unlike OK, this path does not apply the ASCII check and writes no file,
                    // although the instructions name the file path.
                    string messge = Licensing.LicenseManagerStatic.SetActivationInformation(this.tb_Name.Text, this.tb_CompanyName.Text, this.tb_Phone.Text, this.tb_Email.Text, Program.Version, cb_USB.Checked, null, null);

                    string s3 = Environment.NewLine + Environment.NewLine + "Submit OPC Expert activation request using either of the methods below:" + Environment.NewLine +
                                     "\nInternet submission: Use a mobile phone camera to submit QR code below" +
                                     Environment.NewLine + "\nEmail submission: Email file below to info@productsite.example" +
                                     Environment.NewLine + Environment.NewLine + System.IO.Directory.GetCurrentDirectory() + @"\OPC Expert Activation.eaf" +

                                     "\n\n" + "Video demonstration available at https://productsite.example/support/activation-video";

                    DisplayQRDialog(messge, s3);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in the QR dialog, is only logged under a numeric
                // identifier.
                LogTrace.WriteError(24111332, ex);
            }

        }

        private void btn_copy_eaf_Click(object sender, EventArgs e)
        {
            try
            {
                // In remote mode the QR dialog is shown first, then the supplied request is
                // copied.
                if (RemoteActivationMode)
                {
                    DisplayQRDialog(EAF);
                }

                // Local mode builds a fresh request from the placeholder-stripped fields instead
                // of reusing a saved file.
                string messge = RemoteActivationMode ? EAF : Licensing.LicenseManagerStatic.SetActivationInformation(this.tb_Name.GetTextNotPlaceHolder(),
                                                                                                                    this.tb_CompanyName.GetTextNotPlaceHolder(),
                                                                                                                    this.tb_Phone.GetTextNotPlaceHolder(), 
                                                                                                                    this.tb_Email.GetTextNotPlaceHolder(),
                                                                                                                    Program.Version,
                                                                                                                    cb_USB.Checked, null, null);

                // Clipboard.SetText throws on null or empty text, and the catch below only logs
                // it.
                Clipboard.SetText(messge);
            }
            catch (Exception ex)
            {
                LogTrace.WriteError(24111320, ex);
            }
        }

        private void rb_www_opcexpert_com_CheckedChanged_1(object sender, EventArgs e)
        {
            // The website and computer radios sit in separate group boxes, so the other radio is
            // set to the inverse by hand, and the computer's address box follows the computer
            // radio.
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rb_online_computer, !this.rb_www_opcexpert_com.Checked);
            EnableGroupBox(this.rb_online_computer, this.gb_online_computer);
            // Both host radios are re-enabled after the box update so either can still be chosen.
            this.rb_www_opcexpert_com.Enabled = true;
            this.rb_online_computer.Enabled = true;
        }

        private void rb_online_computer_CheckedChanged_1(object sender, EventArgs e)
        {
            // Mirror of the website handler, entered from the computer radio side.
            SpecialControlExtensions.CheckWithoutRaisingEvent(this.rb_www_opcexpert_com, !this.rb_online_computer.Checked);
            EnableGroupBox(this.rb_online_computer, this.gb_online_computer);
            this.rb_www_opcexpert_com.Enabled = true;
            this.rb_online_computer.Enabled = true;
        }
    }
}
