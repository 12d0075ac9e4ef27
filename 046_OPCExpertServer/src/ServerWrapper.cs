/*
 * Adapts the Xi server base class for this server. A static constructor runs once: it checks the
 * host's configured endpoints to flag callback and polling support, and it adjusts the advertised
 * server description. Start and Stop hand off to the shared server root, and the overrides answer
 * per-client queries; most optional query hooks return empty results or throw
 * NotSupportedException. OnInitiate is the session entry point: it builds a Client over the shared
 * DataPool, binds it to a resource-management endpoint at the address the caller used, makes the
 * REST read URL client-specific, and reports the new client count.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Security.Principal;
using System.Collections.Generic;
using Xi.Server.Base;
using Xi.Contracts;
using Xi.Contracts.Data;
using Resources.InterProcess;


namespace OPCExpertServer
{
    using ServiceBase = Xi.Server.Base.ServerBase<OPCExpertServer.Client, Xi.Server.Base.ListRoot>;
    internal class ServerWrapper : ServiceBase
    {
        /// <summary>
        /// Passed as is to every Client created in OnInitiate and assigned outside this class, so
        /// it must be set before any client initiates.
        /// </summary>
        internal static DataPool DataPool;

        /// <summary>
        /// Runs once before the type is first used, so the endpoints must already be loaded in
        /// ServerRoot.ServiceHost; endpoints added later do not change the two flags.
        /// </summary>
        static ServerWrapper()
        {
            ServiceEndpoint endpoint = ServerRoot.ServiceHost.Description.Endpoints.Find(typeof(IRegisterForCallback));
            if (endpoint != null)
            {
                // If this service has an endpoint for callback then we will
                // tell the client when to use it for this service
                _CallbacksSupported = true;
            }

            endpoint = ServerRoot.ServiceHost.Description.Endpoints.Find(typeof(IPoll));
            if (endpoint != null)
            {
                // If this service has an endpoint for polling callback then we will
                // tell the client when to use it for this service
                _PollingSupported = true;
            }

            // ORs one bit into the advertised server types and keeps any bits already set, then
            // clears the namespace.
            ServerRoot._ThisServerEntry.ServerDescription.ServerTypes |= 2u;
            ServerRoot._ThisServerEntry.ServerDescription.ServerNamespace = null;
        }

        public static bool Start()
        {
            // The root's start result is returned unchanged, so a false from the root reaches the
            // caller.
            return ServerRoot.Start("XiServerMesh", false);
        }

        public static void Stop()
        {
            ServerRoot.Stop();
        }

        protected override ServerDetails OnGetServerDetails(Client context)
        {
            ServerDetails retVal = new ServerDetails();
            // Only the vendor info is filled in; every other field keeps its default.
            retVal.VendorInfo = "LORSATO";
            return retVal;
        }

        protected override void OnSetServerRoles(Client context)
        {
        }

        protected override void OnSetServerMethodsAndFeatures(Client client)
        {
        }

        protected override void OnSetVendorMib(Client context)
        {
        }

        protected override List<uint> OnGetLocaleIds(Client context, uint serverType)
        {
            // An empty list means no locale ids are advertised to the client.
            List<uint> retVal = new List<uint>();
            return retVal;
        }

        protected override List<string> OnGetEventFilters(Client context)
        {
            // Event filters, categories and journal options are not offered, so callers of these
            // hooks get an exception instead of an empty result.
            throw new NotSupportedException("OnGetEventFilters() - Not supported");
        }

        protected override List<CategoryConfiguration> OnGetCategoryConfiguration(Client context)
        {
            throw new NotSupportedException("OnGetCategoryConfiguration() - Not supported");
        }

        protected override DataJournalOptions OnGetDataJournalOptions(Client context)
        {
            throw new NotSupportedException("OnGetDataJournalOptions() - Not supported");
        }

        protected override List<uint> OnGetEventJournalFilters(Client context)
        {
            throw new NotSupportedException("OnGetEventJournalFilters() - Not supported");
        }

        protected override List<CategoryConfiguration> OnGetEventJournalCategoryConfiguration(Client context)
        {
            throw new NotSupportedException("OnGetEventJournalCategoryConfiguration() - Not supported");
        }

        protected override void OnValidateContextSecurity(string applicationName, string workstationName, OperationContext ctx)
        {
            // Both names must be non-empty; an empty string is rejected with
            // ArgumentNullException, the same as null, before any Client exists.
            if (String.IsNullOrEmpty(applicationName))
            {
                var reason2 = new ArgumentNullException("applicationName");
                throw reason2;
            }

            if (String.IsNullOrEmpty(workstationName))
            {
                var reason2 = new ArgumentNullException("workstationName");
                throw reason2;
            }
        }

        protected override IIdentity OnGetPrimaryIdentity(OperationContext ctx)
        {
            // The server process identity is the fallback, used when the channel carries no
            // primary identity.
            IIdentity identity = WindowsIdentity.GetCurrent();

            // Mono throws instead of returning null when the binding carries no security.
            ServiceSecurityContext security = null;
            try { security = ctx.ServiceSecurityContext; } catch (NullReferenceException) { }
            if (security != null && security.PrimaryIdentity != null)
                identity = security.PrimaryIdentity;

            return identity;
        }

        public override uint OnNegotiateContextOptions(uint requestedContextOptions)
        {
            // Every requested option bit is accepted as is; nothing is narrowed.
            uint newContextOptions = requestedContextOptions;

            return newContextOptions;
        }

        protected override Client OnInitiate(string applicationName, string workstationName, ref uint localeId, ref uint contextTimeout,
                uint contextOptions, OperationContext ctx, IIdentity userIdentity,
                List<EndpointDefinition> listEndpointDefinitions, out string reInitiateKey)
        {
            // Client takes localeId and contextTimeout by ref and may adjust them; its final
            // values are copied back to the caller after the endpoint setup.
            Client retVal = new Client(this, DataPool, ctx.SessionId, applicationName, workstationName,
                                          ref localeId, ref contextTimeout, contextOptions, userIdentity);

            // Connect to a callback service for the resource management contract
            List<EndpointDefinition> listRequestedEndpointDefinitions = ServerRoot.ServiceHost.Description.
                Endpoints
                .Where(ep => ep.Contract.Name.EndsWith(typeof(IResourceManagement).Name)
                    && ep.Address.Uri.OriginalString == ctx.Channel.LocalAddress.Uri.OriginalString)
                .Select(ep => new EndpointDefinition()
                {
                    EndpointId = Guid.NewGuid().ToString(),
                    BindingName = ep.Binding.Name,
                    ContractType = ep.Contract.Name,
                    Url = ep.Address.Uri.AbsoluteUri,
                    EndpointDescription = ep
                })
                .ToList();

            // A match needs a contract name ending in the IResourceManagement name and the exact
            // original address string of the incoming channel. ToList never yields null, so only
            // an empty result throws. When several endpoints match, only the first is used.
            if (listRequestedEndpointDefinitions == null || listRequestedEndpointDefinitions.Count == 0)
                throw new Exception("Unable to locate connected Resource Management Endpoint");

            retVal.CreateConnectedResourceManagementEndpoint(listRequestedEndpointDefinitions[0]);
            reInitiateKey = retVal.ReInitiateKey;
            localeId = retVal.LocaleId;
            // The timeout goes back in milliseconds, so a two-minute timeout becomes 120000.
            contextTimeout = (uint)retVal.ContextTimeout.TotalMilliseconds;

            // Only the first WebHttpBinding endpoint with the IRestRead contract is rewritten. Its
            // URL gets the client id and contract name appended, for example
            // base/changes/{Id}/IRestRead, which gives each client its own change path.
            var endpointDef = listEndpointDefinitions.Find(
                ep => ep.BindingName == "WebHttpBinding" &&
                    ep.ContractType == typeof(IRestRead).Name
            );
            if (endpointDef != null)
                endpointDef.Url = string.Format("{0}/changes/{1}/{2}",
                        endpointDef.Url, retVal.Id, typeof(IRestRead).Name
                );


            // This runs after the URL rewrite, so the context stores the client-specific REST URL.
            retVal.AddEndpointsToContext(listEndpointDefinitions);
            // The count rises only after initiation succeeds; any exception above leaves it
            // unchanged.
            ServerMain.ClientCountChanged(1);
            return retVal;
        }
    }
}
