/*
 * Handles the credential and certificate side of an OPC UA server connection, plus several
 * session-level operations. Server certificates from the default endpoint go into the validator's
 * trust list and into a client folder on disk. User credentials are read from and written to a
 * per-server settings file named by GetConnectionSettingsFileName, either as UACredentials XML or
 * in an older line-based format. m_identity holds the active user identity shared by the prompt,
 * save and load methods, and m_defaultendpoint supplies the endpoint details every XML save
 * writes, so it must be set first. CreateConfiguration loads saved credentials, discovers
 * endpoints if needed and registers certificates before a session; the rest covers method calls,
 * publishing-interval probing, subscription rebuilding and endpoint ordering.
 */
using Debugging;
using EasyModbus.Exceptions;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using CommonInterfaces;
using Resources.Extensions;
using Resources.Modals;
using static System.Net.Mime.MediaTypeNames;
#pragma warning disable IDE1006 // Naming Styles

namespace Resources
{
    /// <summary>
    /// /commentary Serializable class to allow comparison of OPC servers in the Resource Browser
    /// </summary>
    public partial class UAServer : Resources.EServer, System.Xml.Serialization.IXmlSerializable, IHistorical, IAlarmsConditions
    {
        #region Public Methods and Operators

        /// <summary>
        /// Writes a server certificate file into the client certificate folder, but only when the
        /// entry (or executing) assembly's file name contains the fixed release name. The folder is
        /// derived from the assembly location. Certificates the folder already reports as rejected
        /// or trusted are not written again. Exceptions inside the body are caught and logged.
        /// </summary>
        public void AddCertificateToClientStore(X509Certificate2 certificate)
        {
            try
            {
                string path = string.Empty;
                var assembly = System.Reflection.Assembly.GetEntryAssembly();
                if (assembly != null)
                    path = assembly.CodeBase;
                else
                {
                    // Assembly.GetEntryAssembly() can return null when called from a library.  
                    var assemblyCurr = System.Reflection.Assembly.GetExecutingAssembly();
                    if (assemblyCurr != null)
                        path = assemblyCurr.CodeBase;
                }
                var uri = new System.UriBuilder(path);
                string newpath = Uri.UnescapeDataString(uri.Path);
                // The check is a case-sensitive Contains on the file name without extension, and a
                // non-matching build returns before any folder is created.
                if (Path.GetFileNameWithoutExtension(newpath).Contains("OPC Expert") == false)
                {
                    // Assembly dll is not in [Name] folder, so it is not an official release. 
                    return;
                }
                // GetPathRoot equals the whole path only for a bare root such as "C:\", so in
                // every other case the file name is stripped to leave its directory.
                if (Path.GetPathRoot(newpath) != newpath)
                {
                    newpath = Path.GetDirectoryName(newpath);
                }
                // Appends the resources subfolder only when the directory is not already named
                // that way, so the level is never added twice.
                if (Path.GetFileNameWithoutExtension(newpath) != "Expert Resources")
                {
                    // Add the needed folder.
                    newpath = Path.Combine(newpath, "Expert Resources");
                }
                // The returned store path is used both by the rejected and trusted lookups and as
                // the parent of the subfolder the file is written into.
                newpath = CreateClientCertificateStore(newpath);
                bool accept = true;
                if (IsRejectedServerCertifiate(newpath, certificate))
                {
                    accept = false;
                    return;
                }
                if(IsTrustedServerCertifiate(newpath, certificate))
                {
                    accept = true;
                    return;
                }

                if(accept)
                    newpath = System.IO.Path.Combine(newpath, "AcceptedCertificates");
                else
                    newpath = System.IO.Path.Combine(newpath, "RejectedCertificates");

                // The simple name is taken from the subject (false selects subject, not issuer)
                // and forms part of the file name.
                string name = certificate.GetNameInfo(X509NameType.SimpleName, false);

                // A certificate with a private key is saved as PFX, which can carry the key;
                // otherwise only the public certificate is saved as DER.
                if (CertificateHelper.HasPrivateKey(certificate))
                {
                    // The file name is "<name> [<thumbprint>].pfx"; slashes become underscores
                    // because a slash in a subject name would otherwise be read as a directory
                    // separator.
                    newpath = System.IO.Path.Combine(newpath,
                        (name + " [" + certificate.Thumbprint + "].pfx").Replace("/", "_"));
                    // The Try writer reports failure through its return value, and both outcomes
                    // are logged at info level only.
                    if (CertificateHelper.TryWritePfxPrivateKey(newpath, certificate))
                    {
                        LogTrace.WriteInfo("Successfully saved server certificate [" + name + "]");
                    }
                    else
                    {
                        LogTrace.WriteInfo("Could not successfully save server certificate [" + name + "]");
                    }
                }
                else
                {
                    newpath = System.IO.Path.Combine(newpath,
                        (name + " [" + certificate.Thumbprint + "].der").Replace("/", "_"));
                    // Same naming scheme with a .der extension; for example, subject "Srv/1" with
                    // thumbprint AB12 gives "Srv_1 [AB12].der".
                    if (CertificateHelper.TryWriteDerPublicKey(newpath, certificate))
                    {
                        LogTrace.WriteInfo("Successfully saved server certificate [" + name + "]");
                    }
                    else
                    {
                        LogTrace.WriteInfo("Could not successfully save server certificate [" + name + "]");

                    }
                }
            }
            catch (Exception e)
            {
                LogTrace.WriteError(
                    $"An error occurred when saving server's certificate [{certificate.GetNameInfo(X509NameType.SimpleName, false)}]. Error: {e}");
            }
        }
        /// <summary>
        /// Parses the raw certificate blob sent by the server and forwards it to the
        /// X509Certificate2 overload.
        /// </summary>
        public void AddCertificateToTrustList(byte[] servercertificate)
        {
            AddCertificateToTrustList(Utils.ParseCertificateBlob(servercertificate));
        }
        /// <summary>
        /// Passes a new CertificateTrustList holding only this certificate as the trusted-list
        /// argument of CertificateValidator.Update. Failures produce warnings only. The store path
        /// in the warning is read through null-conditional operators, so a missing configuration
        /// cannot break the logging.
        /// </summary>
        public void AddCertificateToTrustList(X509Certificate2 certificate)
        {
            try
            {

                CertificateTrustList trustedStore = new CertificateTrustList();
                trustedStore.TrustedCertificates.Add(certificate, null);
                m_configuration.CertificateValidator.Update(null, trustedStore, null);
            }
                catch (Exception exc)
            {
                LogTrace.WriteWarning("Unable to write the certificate to the Certificate Trust Store");
                LogTrace.WriteWarning("Trust Store Location: " + (m_configuration?.SecurityConfiguration?.TrustedIssuerCertificates?.StorePath ?? ""));
                LogTrace.WriteWarning("Error: " + exc.ToString());
            }
        }
        public void RemoveCertificateFromTrustList(byte[] servercertificate)
        {
            // Any exception, including one from parsing a malformed blob, is swallowed, so callers
            // never see a failure from this method.
            try
            {
                X509Certificate2 cert = Utils.ParseCertificateBlob(servercertificate);

                CertificateTrustList trustedStore = new CertificateTrustList();
                m_configuration.CertificateValidator.Update(null, trustedStore, null);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Logs the service exception and tells the caller whether to retry. It returns true only
        /// for the four identity or certificate-use status codes, and only when the process is
        /// interactive, the connection dialog ends with OK and TestingEndpointMode is off. Every
        /// other status code returns false without showing anything.
        /// </summary>
        private bool PrompConnectionDialog(ServiceResultException exception)
        {
            LogTrace.WriteError(24110833, exception);
            LogTrace.WriteError(nameof(Opc.Ua.ServiceResultException) + " = " + exception.Result.StatusCode.ToString());
            switch (exception.Result.StatusCode.Code)
            {
                //Authentication token rejected by server
                case StatusCodes.BadCertificateUseNotAllowed:
                case StatusCodes.BadUserAccessDenied:
                case StatusCodes.BadIdentityTokenInvalid:
                case StatusCodes.BadIdentityTokenRejected:
                    LogTrace.WriteError(
                        "An error occurred opening the session to the UA Server \"" + GetOriginalName +
                        "\".  The identity token was rejected: " + exception);
                    LogTrace.WriteError("Will prompt cliet with username and password dialog");
                    // UserInteractive is false when running as a service or another host without a
                    // desktop, where a modal form cannot be shown to a user, so no dialog appears
                    // there.
                    if (Environment.UserInteractive)
                    {
                        if (PromptForConnectionSettings() && !TestingEndpointMode)
                            return true;
                    }

                    break;

            }
            return false;
        }
        /// <summary>
        /// Shows the UAConnection dialog for this server with its endpoints in security order. Only
        /// OK returns true. Cancel, any other result, or an exception while building or showing the
        /// form returns false, and the using block disposes the form on every path.
        /// </summary>
        public bool PromptForConnectionSettings()
        {
            
            try
            {
                using (
                    UAConnection modalForm = new UAConnection(this, GetEndpoints()))
                {
                    switch (modalForm.ShowDialog())
                    {
                        case DialogResult.OK:
                            return true;
                        case DialogResult.Cancel:
                            //Do nothing
                            break;
                    }
                }
            }
            catch (Exception)
            {
                //pass
            }
            return false;
        }
        /// <summary>
        /// When the username or password is missing, both fields are taken from the saved file
        /// before the dialog opens. On OK, m_identity becomes a UserIdentity built from the dialog
        /// fields, and the values are saved if the user ticked the save option. Any other dialog
        /// result returns false and leaves m_identity unchanged.
        /// </summary>
        public bool PromptForUserIdentity(string username = "", string password = "")
        {
            if(string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                var credentials = GetSavedCredentials();
                // The saved username is held in Address. An empty Address means nothing usable was
                // saved, so the caller's partial input is kept; for example, "op" with an empty
                // password and no file opens the dialog showing "op" and a blank password.
                if (string.IsNullOrEmpty(credentials.Address) == false)
                {
                    username = credentials.Address;
                    password = credentials.Password;
                    
                }
            }
            using (UsernameAndPassword usernamePasswordForm = new UsernameAndPassword(username, password))
            {
                if (usernamePasswordForm.ShowDialog() == DialogResult.OK)
                {
                    var creds = new ServerCredentials(usernamePasswordForm.UserName, usernamePasswordForm.Password, false);
                    // Saving goes through SaveCredentials, which reads m_defaultendpoint and its
                    // SelectedUserTokenPolicy, so both must already be set.
                    if(usernamePasswordForm.SaveCredentials)
                        SaveCredentials(creds, true);
                    m_identity = new UserIdentity
                    (
                        usernamePasswordForm.UserName,
                        usernamePasswordForm.Password
                    );
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true only when the file existed and was deleted. A missing file also returns
        /// false, so false alone does not mean an error occurred.
        /// </summary>
        public bool ClearCredentials()
        {
            string filename = GetConnectionSettingsFileName();
            if (File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                    return true;
                }
                catch (Exception e)
                {
                    LogTrace.WriteError($"An error occurred deleting the credential file: {e.Message}");
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Takes the object node from a UABranch or UAItem and calls the method node on the session
        /// with args. Any other resource type throws ArgumentException before the server is
        /// contacted. Service errors go to CheckException and other exceptions to the log, and if
        /// those return, the result is null, so callers must treat null as a failed call.
        /// </summary>
        public IList<object> CallMethod(Resource resource, UAItem method, params object[] args)
        {
            IList<object> outputArguments = null;
            NodeId nodeId;
            switch (resource)
            {
                case UABranch branch:
                    nodeId = (NodeId) branch.NodeIdentifier.NodeId;
                    break;
                case UAItem Uaitem:
                    nodeId = (NodeId) Uaitem.Item.NodeId;
                    break;
                default:
                    throw new ArgumentException("Resource type " + resource.GetType().Name + " is not supported. UA method calls require a UAItem or UABranch as the target resource.");
            }

            try
            {
                outputArguments = m_session.Call(nodeId, (NodeId)method.Item.NodeId, args);
            }
            catch (ServiceResultException src)
            {
                CheckException(src);
            }
            catch (Exception exc)
            {
                LogTrace.WriteError(exc);
            }
            return outputArguments;
        }
        /// <summary>
        /// Builds one request per condition against the given method and keeps the condition as the
        /// request Handle. With a non-null comment, the inputs are the condition's EventId followed
        /// by the comment as LocalizedText; with null, there are no inputs. An empty list returns
        /// an empty collection without contacting the server.
        /// </summary>
        public CallMethodResultCollection CallACMethod(NodeId methodId, List<ConditionState> conditions, string comment)
        {
            CallMethodRequestCollection requests = new CallMethodRequestCollection();
            foreach (ConditionState condition in conditions)
            {
                CallMethodRequest request = new CallMethodRequest();
                request.ObjectId = condition.NodeId;
                request.MethodId = methodId;
                request.Handle = condition;
                if (comment != null)
                {
                    request.InputArguments.Add(new Variant(condition.EventId.Value));
                    request.InputArguments.Add(new Variant(new LocalizedText(comment)));
                }
                requests.Add(request);
            }
            if (requests.Count == 0)
            {
                return new CallMethodResultCollection();
            }
            CallMethodResultCollection results = null;
            DiagnosticInfoCollection diagnosticInfos = null;
            m_session.Call(null, requests, out results, out diagnosticInfos);
            // ValidateResponse and ValidateDiagnosticInfos throw when the result counts do not
            // match the requests, so the returned results line up one-to-one with the conditions
            // passed in.
            ClientBase.ValidateResponse(results, requests);
            ClientBase.ValidateDiagnosticInfos(diagnosticInfos, requests);
            return results;
        }
        private string GetSettingsCredentialsPath()
        {
            //Get the bin folder
            string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
            var uri = new System.UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);

            //Go up two layers, should be now at Expert.exe, top plugin directory
            path = Path.GetDirectoryName(path);
            path = Path.GetDirectoryName(path);
            path = Path.Combine(path, "Settings");
            // The file name is produced by ServerCredentials.GetFileName from the computer's
            // browse path and the port parsed from Url.
            return Path.Combine(path, CommonInterfaces.ServerCredentials.GetFileName(Computer.BrowsePath, new UriBuilder(Url).Port.ToString()));
        }
        /// <summary>
        /// Parses the settings file as UACredentials XML. On success, it also fills DefaultEndpoint
        /// from the file when none is set yet, so loading credentials can restore the endpoint used
        /// last time. When parsing fails, it returns a default ServerCredentials rather than null.
        /// </summary>
        private CommonInterfaces.ServerCredentials GetSavedCredentials()
        {
            string filename = GetConnectionSettingsFileName();
                       
            if(UACredentials.TryParse(filename, out UACredentials xmlDoc))
            {
                if (DefaultEndpoint == null && xmlDoc.HasDefaultEndpoint())
                {
                    DefaultEndpoint = ParseEndpoint(xmlDoc.DefaultEndpoint);
                }
                return xmlDoc.Credentials;

            }
            else
                return new CommonInterfaces.ServerCredentials();

                
           
        }
        /// <summary>
        /// Reads the older line-based format. The first two lines are the username and password,
        /// and the third to fifth lines are the endpoint text, token policy and security policy
        /// URI. A file with fewer than three lines is logged as corrupt and gives the default
        /// value. A blank endpoint line leaves DefaultEndpoint untouched.
        /// </summary>
        private CommonInterfaces.ServerCredentialsOLD GetSavedCredentialsOLD()
        {
            string filename = GetConnectionSettingsFileName();

            if (!File.Exists(filename))
                return default(CommonInterfaces.ServerCredentialsOLD);
            string[] tmp = File.ReadAllLines(filename);
            if (tmp.Count() < 3)
            {
                LogTrace.WriteError("We were able to read the " + filename + " file but the file was corrupt.");
                return default(CommonInterfaces.ServerCredentialsOLD);
            }
            string u = tmp.ElementAtOrDefault(0);
            string p = tmp.ElementAtOrDefault(1);
            // ElementAtOrDefault returns null past the end of the array, so a three-line file
            // passes null for the token policy and security policy URI to ParseEndpoint.
            if (!string.IsNullOrEmpty(tmp.ElementAtOrDefault(2)))
            {
                ConfiguredEndpoint p2 = ParseEndpoint(tmp.ElementAtOrDefault(2), tmp.ElementAtOrDefault(3),
                    tmp.ElementAtOrDefault(4));
                DefaultEndpoint = p2;
            }

            var Retypass = new CommonInterfaces.ServerCredentialsOLD(u, p, true);

            return Retypass;
        }
        /// <summary>
        /// Chooses what to persist from m_identity. Only a UserIdentity with a username token saves
        /// its name and decrypted password. An anonymous token, any other token type, a
        /// non-UserIdentity or a null identity all save empty credentials. Every path overwrites
        /// the file.
        /// </summary>
        private void SaveCredentials()
        {
            if (m_identity is UserIdentity userIdentity)
            {
                if (userIdentity.TokenType == UserTokenType.Anonymous)
                {
                    SaveCredentials(new ServerCredentials(), true);
                    return;
                }
                else if (userIdentity.TokenType == UserTokenType.UserName && userIdentity.GetIdentityToken() is UserNameIdentityToken userNameIdentityToken)
                {
                    SaveCredentials(new ServerCredentials(userNameIdentityToken.UserName, userNameIdentityToken.DecryptedPassword, false), true);
                    return;
                }
            }
            SaveCredentials(new ServerCredentials(), true);
        }
        /// <summary>
        /// Writes UACredentials XML that combines the credentials with the default endpoint's text,
        /// the selected token policy and its security policy URI. A missing file is created empty
        /// first, and if that fails, the method logs and returns without writing. With overwrite
        /// false, only the file's existence is ensured.
        /// </summary>
        private void SaveCredentials(ServerCredentials credentials, bool overwrite)
        {
            string filename = GetConnectionSettingsFileName();
            // Create the save file if it doesn't already exist
            if (!File.Exists(filename))
            {
                try
                {
                    // File.Create returns an open stream, and closing it at once releases the file
                    // so the later write can open it.
                    File.Create(filename)?.Close();
                }
                catch (Exception e)
                {
                    LogTrace.WriteError($"We were able to read the \"{filename}\" file but the file was corrupt. ERROR: {e}");
                    return;
                }
            }

            var endpoint = m_defaultendpoint.ToString();
            var policy = m_defaultendpoint.SelectedUserTokenPolicy.ToString();
            var uri = m_defaultendpoint.SelectedUserTokenPolicy.SecurityPolicyUri;

            var connection = new UACredentials(credentials, endpoint, policy, uri);
            if (overwrite)
            {
                connection.SaveXml(filename);
            }
        }
        /// <summary>
        /// Line-format counterpart of SaveCredentials. It writes five lines (encrypted address,
        /// encrypted password, endpoint, token policy, security policy URI), replacing the whole
        /// file when overwrite is set.
        /// </summary>
        private void SaveCredentialsOLD(CommonInterfaces.ServerCredentialsOLD credentials, bool overwrite)
        {
            string filename = GetConnectionSettingsFileName();
            // Create the save file if it doesn't already exist
            if (!File.Exists(filename))
            {
                try
                {
                    File.Create(filename)?.Close();
                }
                catch (Exception e)
                {
                    LogTrace.WriteError($"We were able to read the \"{filename}\" file but the file was corrupt. ERROR: {e}");
                    return;
                }
            }

            var connection = new List<string>();
            connection.Add(credentials.EncryptedAddress);
            connection.Add(credentials.EncryptedPassword);
            connection.Add(m_defaultendpoint.ToString());
            connection.Add(m_defaultendpoint.SelectedUserTokenPolicy.ToString());
            connection.Add(m_defaultendpoint.SelectedUserTokenPolicy.SecurityPolicyUri);
            if (overwrite)
            {
                File.WriteAllLines(filename, connection.ToArray());
            }

        }
        #region saveandload
        /// <summary>
        /// Replaces m_identity with the identity built from the saved credentials, whatever
        /// identity was set before, and returns those credentials. The read may also set
        /// DefaultEndpoint.
        /// </summary>
        public CommonInterfaces.ServerCredentials LoadSavedCredentials()
        {
            var cred = GetSavedCredentials();
            
            m_identity =
                cred.GetUserIdentity();
            return cred;
        }
        #endregion
        /// <summary>
        /// With an identity set, the key pair is saved only when the current token is an X.509
        /// token; other token types save nothing. Without an identity, the parameterless overload
        /// writes empty credentials.
        /// </summary>
        public void SaveConnectionInfo(string public_key, string private_key, bool overwrite)
        {
            if(m_identity != null)
            {
                if (m_identity.GetIdentityToken() is X509IdentityToken xIT)
                {
                    SaveCredentials(new ServerCredentials(public_key, private_key), overwrite);
                } 
            }
            else
            {
                SaveCredentials();
            }
            
        }
        /// <summary>
        /// Same shape for username tokens: the token's name and decrypted password are saved with
        /// the given overwrite flag. Non-username tokens save nothing, and a null identity writes
        /// empty credentials.
        /// </summary>
        public void SaveConnectionInfo(bool overwrite)
        {
            if (m_identity != null)
            {
                if (m_identity.GetIdentityToken() is UserNameIdentityToken uNIT)
                {
                    SaveCredentials(new ServerCredentials(uNIT.UserName, uNIT.DecryptedPassword, false), overwrite);
                }
            }
            else
            {
                SaveCredentials();
            }
            
        }
        /// <summary>
        /// Reads the file first, which can fill DefaultEndpoint. A null m_identity is then replaced
        /// by the saved identity. For a username identity, SaveCredentials is called with overwrite
        /// false, which only ensures the file exists.
        /// </summary>
        public void LoadConnectionInfo()
        {
            var CR = GetSavedCredentials();
            if (m_identity != null)
            {
                var uit = m_identity.GetIdentityToken();
                if (uit is UserNameIdentityToken NIT)
                {
                    SaveCredentials(new ServerCredentials(NIT.UserName, NIT.DecryptedPassword, false), false);
                }

            }
            else
            {
                m_identity = CR.GetUserIdentity();
            }
        }
        /// <summary>
        /// Prepares the default endpoint and certificates for a session and then returns m_session
        /// as it stands. It returns null when no endpoint can be discovered, when loading the
        /// client certificate throws ExpertException, or when the name and URL checks throw.
        /// </summary>
        private Session CreateConfiguration()
        {
            // Loading saved credentials first can set DefaultEndpoint from the file, which can
            // make the discovery branch below unnecessary.
            if(HasSavedCredentials)
            {
                LoadSavedCredentials();
            }
            //Find the endpoint
            if (m_defaultendpoint == null)
            {
                LogTrace.WriteInfo("17091101 - The default end point was empty.");
                // a discovery under way on another thread (the reconnect) may have filled the endpoints and not yet chosen the default one
                if (m_endpoints == null || m_endpoints.Count == 0 || m_defaultendpoint == null)
                {
                    LogTrace.WriteInfo("17091102 - The end point was empty.");
                    // The steps after this block dereference m_defaultendpoint, so a successful
                    // discovery has to leave it set.
                    if (!DiscoverEndPoints(false))
                    {
                        LogTrace.WriteInfo("17091103 - Could not discover any end points.");
                        LogTrace.WriteMethodLog(false, $"Connect: {Url}");

                        return null;
                    }
                }
            }
            try
            {
                // A client certificate is loaded only when the endpoint signs or encrypts;
                // MessageSecurityMode.None skips it. An ExpertException here marks the server as
                // disconnected and failed.
                if (m_defaultendpoint.Description.SecurityMode != Opc.Ua.MessageSecurityMode.None)
                {
                    LogTrace.WriteInfo("17091104 - Loading in the certificate.");
                    Certificate = LoadCertificate();
                    LogTrace.WriteInfo("17091105 - Done loading in the certificate.");
                }
            }
            catch (ExpertException exc)
            {
                BState = BaseState.Disconnected;
                State = ServerState.Fail;
                CheckException(exc, false);
                return null;
            }           
           
            bool aud = true;
            m_defaultendpoint.Configuration.UseBinaryEncoding = aud;
            // EndpointConfiguration times are in milliseconds: channel and security token
            // lifetimes are 200 s, and the operation timeout is 2,000,000 ms, about 33 minutes.
            m_defaultendpoint.Configuration.ChannelLifetime = 200000;
            m_defaultendpoint.Configuration.OperationTimeout = 2000000;
            m_defaultendpoint.Configuration.SecurityTokenLifetime = 200000;
            // MaxMessageSize is 2^24 bytes (16 MiB), and MaxStringLength is kept slightly below
            // it.
            m_defaultendpoint.Configuration.MaxMessageSize = 16777216;
            m_defaultendpoint.Configuration.MaxStringLength = 16646145;
            

            // Removing before adding keeps exactly one registration of the handler across repeated
            // connects; removing a handler that is not registered does nothing.
            m_configuration.CertificateValidator.CertificateValidation -= CertificateValidator_CertificateValidation;
            m_configuration.CertificateValidator.CertificateValidation += CertificateValidator_CertificateValidation;
            // With a null or empty server certificate, nothing is added to the trust list or the
            // disk. A warning ResourceInfo is queued only if an identical one is not already
            // waiting, and is then sent.
            if (m_defaultendpoint.Description.ServerCertificate == null || m_defaultendpoint.Description.ServerCertificate?.Length == 0)
            {

                LogTrace.WriteError("The server returned no certificate, all certificate checks will be skipped if not will fail.");

                ResourceInfo r = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
                r.Source = Description;
                r.MessageLevel = Resources.ResourceInfo.Level.Warning;
                r.ErrorCode = 2264924160;
                r.Description = $"Attention: The server {Description} ({Url}) has a problem with its X.509 certificate. This certificate is either empty or missing.{'\n'}{'\n'}" +
                    $"Suggested action: None required. This message only indicates some OPC applications may have a problem connecting to this OPC server. OPC Expert will skip all certificate checks during this session.";
                ResourceInfo.EnqueueIfUnique(r);
                this.SendMessage();
            }
            else
            {
                // A present certificate is added both to the validator's trust list and to the
                // client folder on disk.
                X509Certificate2 cert = Utils.ParseCertificateBlob(m_defaultendpoint.Description.ServerCertificate);
                AddCertificateToTrustList(cert);
                AddCertificateToClientStore(cert);
            }
            // UpdateBeforeConnect asks the client stack to refresh the endpoint description from
            // the server before connecting.
            m_defaultendpoint.UpdateBeforeConnect = true;
            LogTrace.WriteInfo($"17042524 - Create session for: {UserFriendlyName}");
            try
            {
                // CheckPublishError is turned on for a friendly name containing a fixed marker
                // (compared in upper case), or for a Url that matches, ignoring case, the
                // discovery URL built for this computer.
                if (this.UserFriendlyName.ToUpper().Contains("B&R"))
                    CheckPublishError = true;
                if (this.Url.ToLower() == CreateExpertUADiscoveryUrl(this.Computer.BrowsePath).ToLower())
                    CheckPublishError = true;

            }
            catch (Exception e)
            {
                LogTrace.WriteError($"An error occurred creating a session: {e}");
                return null;
            }

            return m_session;
        }
        /// <summary>
        /// Probes whether the server accepts a publishing interval by creating a throwaway
        /// subscription at the requested rate and reading the revised CurrentPublishingInterval.
        /// Negative input is clamped to 0. It returns true when the rate was kept; otherwise it
        /// returns false with rate set to the revised value. For example, requesting 50 when the
        /// server revises to 100 gives rate 100 and false.
        /// </summary>
        public override bool CheckUpdateRate(ref int rate)
        {
            LogTrace.WriteMethodLog(true, "Checkupdaterate");
            if (rate < 0)
                rate = 0;
            int rate0 = rate;
            bool output = false;
            var testingspeed1 = new Subscription();
            testingspeed1.DisplayName = "testingSpeed";
            testingspeed1.PublishingInterval = (int)(rate);
            testingspeed1.KeepAliveCount = 50;
            testingspeed1.LifetimeCount = 12000;
            testingspeed1.MaxNotificationsPerPublish = 1000;
            testingspeed1.Priority = 0;
            // Publishing is disabled so the test subscription sends no notifications while it
            // exists.
            testingspeed1.PublishingEnabled = false;
            try
            {
                LogTrace.WriteInfo($"Checking update rate for the update rate of: {rate}");
                m_session.AddSubscription(testingspeed1);

                testingspeed1.Create();

                LogTrace.WriteInfo($"Finished update rate for the update rate of: {rate}");
                // CurrentPublishingInterval is a double, so a revision such as 100.5 counts as a
                // change and is truncated to 100 by the cast.
                if (testingspeed1.CurrentPublishingInterval != rate0)
                {
                    output = false;
                    rate = (int)testingspeed1.CurrentPublishingInterval;
                }
                else
                {
                    output = true;
                }
                //Cancel the testing subscriber
                try
                {
                    // A failed removal is only logged, and the probe result still stands.
                    bool success = m_session.RemoveSubscription(testingspeed1);
                    if (success == false)
                    {
                        LogTrace.WriteError("14072598 - there was a problem canceling the test subscription in CheckUpdateRate.");
                    }
                }
                catch (Exception exc)
                {
                    LogTrace.WriteError("14072599 - there was a problem canceling the test subscription in CheckUpdateRate. Exception: " + exc.Message);
                }
                // A server revision above the request raises MaxUpdateRate to the revised rate;
                // for example, requested 50 and revised 100 sets it to 100.
                if (rate > rate0)
                    MaxUpdateRate = rate;
                // Otherwise MaxUpdateRate takes the rate when it is unset (-1 or 0) or larger than
                // the rate; for example, a maximum of 200 with an accepted 100 becomes 100.
                if (!(rate >= this.MaxUpdateRate && MaxUpdateRate != -1) || MaxUpdateRate == 0)
                    MaxUpdateRate = rate;
            }
            catch (Exception exc)
            {
                CheckException(exc, false);
                throw exc;
            }
            //reassign scanrate
            if (ScanRate == -1 || ScanRate > MaxUpdateRate)
                ScanRate = MaxUpdateRate;
            LogTrace.WriteMethodLog(false, "Checkupdaterate");
            return output;
        }
        #region Subscription Methods
        /// <summary>
        /// /commentary adds a data change event for notifications from the server
        /// </summary>
        /// <param name="subscription"></param>
        public override void AddDataChangedEvent(ISubscription subscription)
        {
            // Each handler is removed before being added so a subscription is hooked only once.
            // The as-cast expects a UASubscription, and any other ISubscription makes the member
            // access throw NullReferenceException.
            m_session.Notification -= (subscription as UASubscription).OnDataChange;
            m_session.Notification += (subscription as UASubscription).OnDataChange;
            subscription.DataChanged -= this.SubscriptionDataChanged;
            subscription.DataChanged += this.SubscriptionDataChanged;
        }
        /// /commentary re-add all the subscriptions and all the items.
        internal override void ReSubscribeItems()
        {
            LogTrace.WriteMethodLog(true, "ReSubscribeItems: " + Subscriptions.Count);
            // The flag stays false while the rebuild runs and becomes true at the end even when
            // some subscriptions failed. An exception from AddSubscription leaves it false.
            this.FinishedResubscribing = false;
            // Subscriptions and copies of their item lists are snapshotted first, because
            // ClearSubscriptions disposes every inner subscription before the base clear.
            var temp = new Dictionary<ISubscription, List<EItem>>();
            foreach (var sub in this.Subscriptions.Values)
            {
                LogTrace.WriteInfo("ReSubscribeItems on Server: " + sub.Name);
                temp.Add(sub, new List<EItem>(sub.Items));
            }
            this.ClearSubscriptions();
            foreach (var key in temp)
            {
                // Subscriptions whose name contains "system", ignoring case, were cleared above
                // and are not recreated here.
                if (key.Key.Name.ToLower().Contains("system"))
                {
                    continue;
                }
                var success = false;
                // success comes back by reference, and data-change handlers are attached here only
                // when it is false.
                var newsub = this.AddSubscription(key.Key, ref success);
                if (newsub == null)
                {
                    LogTrace.WriteError("16060101 - There was an error trying to add the subscription.");
                }
                else
                {
                    if (!success)
                        AddDataChangedEvent(newsub);
                    try
                    {
                        // When AddItems fails, failed items leave ActiveItems. If every item of
                        // this subscription failed, the next message from the first item's
                        // ResourceInfo is moved to the shared queue, unless an identical one is
                        // already there, and the subscription is skipped.
                        if (key.Value.Count > 0)
                            if (!newsub.AddItems(key.Value))
                            {
                                //Remove any failed items, which will now exclude Fail and UnsupportedByServer
                                this.ActiveItems.RemoveAll(e => e.State == EItem.ItemState.Fail);
                                //This is a fail safe. Will be hit only if a subscription has all items removed.
                                if (key.Value.TrueForAll(i => i.State == EItem.ItemState.Fail))
                                {
                                    var x = key.Value.First().ResourceInfo.Dequeue();
                                    ResourceInfo.EnqueueIfUnique(x);
                                    continue;
                                }

                            }
                        // Only items marked Enabled are enabled, so after a partial failure the
                        // surviving enabled items still reach this step.
                        newsub.EnableItems(key.Value.Where(i => i.Enabled).ToList(), true);
                    }
                    catch (Exception exc)
                    {
                        LogTrace.WriteError("17020702 There was a problem in resubscibe items. Exception: " + exc.Message);
                    }
                }
            }
            this.FinishedResubscribing = true;
            LogTrace.WriteMethodLog(false, "ReSubscribeItems: " + Subscriptions.Count);
        }
        /// <summary>
        /// Disposes each wrapped OPC UA subscription, skipping null ones, before the base clear.
        /// The as-cast expects every entry to be a UASubscription.
        /// </summary>
        internal override void ClearSubscriptions()
        {
            foreach (var s in Subscriptions.Values)
            {
                (s as UASubscription).InnerSubscription?.Dispose();
            }
            base.ClearSubscriptions();
        }
        /// <summary>
        /// Unhooks the same two handlers as AddDataChangedEvent. Failures, including an argument
        /// that is not a UASubscription, are logged instead of thrown.
        /// </summary>
        internal override void RemoveDataChangedEvent(ISubscription subscription)
        {
            try
            {
                m_session.Notification -= (subscription as UASubscription).OnDataChange;
                subscription.DataChanged -= this.SubscriptionDataChanged;
            }
            catch (Exception exc)
            {
                LogTrace.WriteError("An error occurred removing the datachanged event for subscription: " + subscription.Name + " Error: " + exc.ToString());
            }
        }
        #endregion
        #region Datapool
        /// <summary>
        /// Decides whether a failed connection is retried on a non-secure endpoint. The innermost
        /// exception yields a code from ExpertException, ServiceResultException or its HRESULT.
        /// Only one specific code, together with a fixed server description and URL path, goes
        /// further. The first endpoint in security order must have SecurityLevel 0; it then becomes
        /// the default, an info message is queued and Connect is called, returning true.
        /// </summary>
        internal bool DatapoolReconnect(Exception exception)
        {
            uint code = 0;
            while (exception.InnerException != null)
                exception = exception.InnerException;
            if (exception is ExpertException exp)
            {
                code = (uint)exp.ServerCode;
            }
            else if (exception is ServiceResultException UAEx)
            {
                code = UAEx.Result.StatusCode.Code;
            }
            else
            {
                code = (uint)System.Runtime.InteropServices.Marshal.GetHRForException(exception);
            }
            if (code != 0x80130000)
                return false;
            if (this.Description != "OPC Expert UA Server" || !this.Url.Contains("/OpcExpert"))
                return false;
            //look for the endpoint that is has a security level of none. For datapool they only have one security level they support.
            var tmp = GetEndpoints().FirstOrDefault();
            if (tmp == null || tmp.SecurityLevel != 0)
                return false;
            m_defaultendpoint = new ConfiguredEndpoint(null, tmp);
            var r = new ResourceInfo(UserFriendlyName, Computer.UserFriendlyName);
            r.Source = this.GetType().Name;
            r.MessageLevel = Resources.ResourceInfo.Level.Information;
            r.Description = $"Attempting to connect to {Description} ({Url}) on a non-secure endpoint.";
            ResourceInfo.EnqueueIfUnique(r);
            SendMessage();
            Connect();
            return true;
        }
        #endregion
        #region Others
        /// <summary>
        /// /commentary Gets all the endpoints available.
        /// </summary>
        /// <returns>A list of endpoints available on the UA server.</returns>
        public List<EndpointDescription> GetEndpoints()
        {
            // A null endpoint list gives a new empty list rather than null; otherwise the result
            // is a freshly ordered list.
            if (m_endpoints == null)
                return new List<EndpointDescription>();
            return OrderEndpointsBySecurity(m_endpoints);
        }
        /// <summary>
        /// Orders the endpoints by the preffered security policy first. Orders to prefer ones with esier configuration options needed.
        /// </summary>
        /// <param name="endpoints"></param>
        /// <returns></returns>
        private List<EndpointDescription> OrderEndpointsBySecurity(List<EndpointDescription> endpoints)
        {
            // Null or empty input is returned unchanged. Endpoints are sorted by ascending
            // SecurityLevel (OrderBy keeps the order of ties), then the first Sign endpoint is
            // moved to the front unless the first entry already signs. For example, None(0),
            // SignAndEncrypt(3), Sign(1) sorts to None, Sign, SignAndEncrypt, and the result is
            // Sign, None, SignAndEncrypt.
            if (endpoints == null || endpoints.Count == 0)
                return endpoints;
            List<EndpointDescription> ordered = new List<EndpointDescription>(endpoints.Count);
            //order by security level
            ordered = endpoints.OrderBy(e => e.SecurityLevel).ToList();
            // Move the top item to the first position if there is either no security policy or if the encryption is not set to sign.
            EndpointDescription first = ordered.FirstOrDefault();
            if (first == null || first.SecurityMode != MessageSecurityMode.Sign)
            {
                //anything encrytped?
                if (ordered.Any(e => e.SecurityMode == MessageSecurityMode.Sign))
                {
                    EndpointDescription signs = ordered.FirstOrDefault(e => e.SecurityMode == MessageSecurityMode.Sign);
                    ordered.Remove(signs);
                    ordered.Insert(0, signs);
                }
            }
            return ordered;
        }
        #endregion
        #endregion
    }
}
#pragma warning restore IDE1006 // Naming Styles
