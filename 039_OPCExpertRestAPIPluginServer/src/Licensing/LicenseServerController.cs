/*
 * Exposes the static LicenseModel over HTTP. It offers a view of the model's settings and clients,
 * an update of the refresh rate, and activation-file and client operations that pass
 * RequestContext to LicenseModel and return its result. Only Read wraps with request metadata,
 * AddClient uses the browser JSON wrapper, and the rest return results as is.
 */
using Exceptions;
using Licensing;
using MetaDataTags;
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;

namespace OPC_Expert_Rest_API_Plugin_Server.Licensing
{
    public class LicenseServerController : RestApiController
    {
        [HttpGet, Route("license/information")]
        public object Read()
        {
            // Collects eight LicenseModel values into a new dictionary on each call.
            return new Dictionary<string, object>()
            {
                { "Clients", LicenseModel.Clients },
                { "LicenseContainers", LicenseModel.LicenseCacheManager.LicenseContainers },
                { "ComputerName", LicenseModel.ComputerName },
                { "LastUpdateTime", LicenseModel.LastUpdateTime },
                { "UpdateRate", LicenseModel.UpdateRate },
                { "Directory", LicenseModel.Directory },
                { "ModelFilePath", LicenseModel.ModelFilePath },
                { "CacheFilePath", LicenseModel.CacheFilePath },
            }.WrapMetaData(Request);
        }

        [HttpPost, Route("license/information/write")]
        public object WriteInformation(dynamic information)
        {
            // UpdateRate is read from the dynamic body at run time. A missing member, a null body
            // or an unconvertible value throws, and any exception becomes false instead of an
            // error response.
            try
            {
                LicenseModel.UpdateRate = information.UpdateRate;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [HttpGet, Route("license/lastupdatetime")]
        public object ReadLastUpdateTime()
        {
            // Passes the request context to LicenseModel and returns its answer without wrapping,
            // as do the routes below except AddClient.
            return LicenseModel.ReadLastUpdateTime(RequestContext);
        }

        [HttpGet, Route("license/recent")]
        public object GetUpdatedLicenseContainers()
        {
            return LicenseModel.GetUpdatedLicenseContainers(RequestContext);
        }

        [HttpGet, Route("license/read")]
        public object ReadExpertActivationFile(string eaf)
        {
            return LicenseModel.ReadExpertActivationFile(RequestContext, eaf);
        }

        [HttpPost, Route("license/add")]
        public object AddExpertActivationFile([FromBody] LicenseContainer container)
        {
            return LicenseModel.AddExpertActivationFile(RequestContext, container);
        }

        [HttpPost, Route("license/update")]
        public object PostUpdateExpertActivationFile([FromBody] LicenseContainer container)
        {
            return LicenseModel.UpdateExpertActivationFile(RequestContext, container);
        }

        [HttpGet, Route("license/client")]
        public object AddClient(string endpoint)
        {
            // Wrapped for browsers rather than with WrapMetaData, unlike Read.
            return LicenseModel.AddTargetClient(RequestContext, endpoint).WrapAsJsonForBrowser(Request);
        }
    }
}
