/*
 * Describes one forwarding target for licence containers as a set of XML attributes, and pushes a
 * container to that target. Send picks its path from Type. For the website type it fetches the
 * site's current licences and submits the container's EAF only when that EAF is missing. For every
 * other type it posts the whole container. Send returns true only when something was actually
 * changed, and callers use that result to decide whether to log success.
 */
using Licensing;
using System;
using System.Xml.Serialization;

namespace OPC_Expert_Rest_API_Plugin_Server.Licensing
{
    public class LicenseClient
    {
        /// <summary>
        /// Host that LicenseModel.AddTargetClient gives to clients whose endpoint names the
        /// website's domain.
        /// </summary>
        public const string TeldeTixWebsiteEndpoint = "www.teldetix.com";

        [XmlAttribute]
        public string Endpoint { get; set; }

        [XmlAttribute]
        public LicenseClientType Type { get; set; } = LicenseClientType.TeldeTixIntermediateLicenseServer;

        [XmlAttribute]
        public DateTime LastUpdateTime { get; set; }

        [NonSerialized]
        private DateTime m_last_update_time = DateTime.MinValue;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild clients from the model
        /// file.
        /// </summary>
        public LicenseClient()
        {
        }

        public LicenseClient(string endpoint, LicenseClientType type = LicenseClientType.TeldeTixIntermediateLicenseServer)
        {
            Endpoint = endpoint;
            Type = type;
        }

        /// <summary>
        /// Prepares this process to reach licence servers and the activation website, which ask for TLS 1.2.
        /// </summary>
        public static void Initialize()
        {
            // The OR-assignment adds TLS 1.2 to the protocols already enabled for the whole
            // process and does not remove any of them. It only affects connections opened after
            // this call.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
        }

        public bool Send(LicenseContainer container)
        {
            if (Type == LicenseClientType.TeldeTixWebsite)
            {
                bool changes = false;
                var endpoint = Endpoint;
                // The website's full licence dictionary, keyed by EAF, is fetched again on every
                // Send.
                var existing_container = LicensingRestApi.GetLicensesFromTeldeTixWebsite();
                if (existing_container.TryGetValue(container.EAF, out LicenseContainer value))
                {
                    // An EAF the website already holds is only logged, and changes stays false.
                    LicenseModel.WriteLog($"EAF already exists in \"{endpoint}\"");
                }
                else
                {                    
                    LicenseModel.WriteLog($"Attempting to submit EAF to \"{endpoint}\"...");
                    try
                    {
                        value = LicensingRestApi.SubmitEaf(endpoint, container.EAF);
                        LicenseModel.WriteLog($"Successfully submitted EAF to \"{endpoint}\"");                        
                        changes = true;
                    }
                    catch (Exception ex)
                    {
                        // A failed submission is logged rather than thrown, so the caller sees
                        // false and carries on with the next container.
                        LicenseModel.WriteError($"An error occurred while submitting EAF to \"{endpoint}\". Error: {ex}");
                    }
                    LicenseModel.WriteLog($"Finished submitting EAF to \"{endpoint}\"");
                }

                return changes;
            }
            else
            {
                // Type 0 would also land here, but LicenseModel skips type-0 clients before
                // calling Send.
                return LicensingRestApi.PostUpdateLicenseContainer(Endpoint, container);
            }
        }

        public bool GetActivationCode(LicenseContainer container, out Exception exception)
        {
            exception = null;

            try
            {
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            return exception != null;
        }

        /// <summary>
        /// Stored in the model file as the member name in the Type attribute. The numeric values
        /// are 0, 1 and 2.
        /// </summary>
        public enum LicenseClientType : int
        {
            TeldeTix = 0,
            TeldeTixIntermediateLicenseServer = 1,
            TeldeTixWebsite = 2,
        }
    }
}
