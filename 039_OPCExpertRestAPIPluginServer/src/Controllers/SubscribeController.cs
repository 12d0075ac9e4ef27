/*
 * Maps subscription endpoints onto the shared device. Clients can create a subscription from items
 * and paths, change the rate of an existing subscription by ID, or replace its contents with a PUT
 * body. They can also unsubscribe a whole subscription or selected items. Every result is wrapped
 * with request metadata, and all calls except Subscribe pass true as the second argument.
 */
using System.Collections.Generic;
using System.Web.Http;
using Resources;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class SubscribeController : RestApiController
    {
        [HttpGet]
        public object Subscribe([FromUri]List<string> item, [FromUri]List<string> path, string separator = "->",
            string computer = "localhost", string server = null, int rate = 1000, bool async = false,
            bool exception = false)
        {
            return RestDevice.SubscribeRequest(RequestContext, item.ConcreteDistinct(), path, separator,
                computer.ToProperComputer(), server, rate, async, exception).WrapMetaData(Request);
        }

        [HttpGet]
        public object SubscribeByID(string subscription, int rate = 1000, string computer = "localhost")
        {
            // The subscription identifier and new rate go to the device, and the computer name is
            // normalized through ToProperComputer as in every other action.
            return RestDevice.SubscribeRequestByID(RequestContext, subscription, rate, computer.ToProperComputer())
                .WrapMetaData(Request, true);
        }

        [HttpPut]
        public object SubscribeBySubscription(string subscription, [FromBody] JSubscription collection)
        {
            return RestDevice.SubscribeRequestBySubscription(RequestContext, subscription, collection)
                .WrapMetaData(Request, true);
        }

        /// <summary>
        /// Both unsubscribe actions share the "unsubscribe" route template, so Web API tells them
        /// apart by which query parameters the request supplies.
        /// </summary>
        [HttpGet]
        [Route("unsubscribe")]
        public object UnsubscribeBySubscription(string subscription, string computer = "localhost")
        {
            return RestDevice.UnsubscribeRequestBySubscription(RequestContext, subscription,
                computer.ToProperComputer()).WrapMetaData(Request, true);
        }

        [HttpGet]
        [Route("unsubscribe")]
        public object UnsubscribeCollection([FromUri]List<string> item, [FromUri]List<string> path,
            string separator = "->", string subscription = null, string computer = "localhost")
        {
            return RestDevice?.UnsubscribeRequest(RequestContext, item.ConcreteDistinct(), path, separator, subscription,
                computer.ToProperComputer()).WrapMetaData(Request, true);
        }
    }
}
