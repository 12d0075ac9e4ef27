/*
 * Serves archive reads and writes, and keeps a process-wide cache of item values filled from
 * posted payloads. ReadItem answers from the static Items cache when the ID is there and otherwise
 * asks RestDevice's archive; the other read and write actions go straight to RestDevice. The
 * unnamed POST route queues the body for background parsing and returns RequestContext.ArchiveLog
 * without waiting. The parser merges recognised value, quality and timestamp entries into Items
 * while holding a lock on the dictionary.
 */
using Exceptions;
using MetaDataTags;
using Newtonsoft.Json;
using Resources;
using static Resources.JResourceExtensions;
using static OPC_Expert_Rest_API_Plugin_Server.Utilities;
using static OPC_Expert_Rest_API_Plugin_Server.RestApiController;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace OPC_Expert_Rest_API_Plugin_Server.Controllers
{
    public class ArchiveController : RestApiController
    {
        /// <summary>
        /// Static, so one cache serves every request. Keys are item IDs compared with the default
        /// case-sensitive comparer, and every access locks on this object.
        /// </summary>
        public static Dictionary<string, ItemVQT> Items = new Dictionary<string, ItemVQT>();

        [HttpGet]
        public object ReadItem(string id)
        {
            // Only the lookup runs under the lock. The fallback device read runs after the lock is
            // released, so cache writers are not held up by it.
            lock (Items)
            {
                if (Items.TryGetValue(id, out ItemVQT r))
                    return new JItemVQT(r).WrapMetaData(Request);
            }
            // On a cache miss the single ID is wrapped in a one-element list. If RestDevice is
            // null, the null-conditional makes the action return null.
            return RestDevice?.ArchiveRead(RequestContext, new List<string> { id }).WrapMetaData(Request);
        }

        [HttpGet]
        public object ReadItems([FromUri] List<string> items, bool valuesOnly = false)
            => RestDevice?.ArchiveRead(RequestContext, items, valuesOnly).WrapMetaData(Request);

        [HttpPost]
        public object WriteItem(string id, [FromBody] Dictionary<string, dynamic> properties)
        {
            if (properties == null) return "Error: Received empty properties.";
            // The route ID overwrites any ID key in the body, so the URL decides which item is
            // written.
            properties["ID"] = id;
            return RestDevice?.ArchiveWrite(RequestContext, new List<Dictionary<string, dynamic>> { properties }).WrapMetaData(Request);
        }

        [HttpPost]
        public object WriteItems([FromBody]List<Dictionary<string, dynamic>> items)
            => RestDevice?.ArchiveWrite(RequestContext, items).WrapMetaData(Request);

        [HttpPost, Route("")]
        public object WriteItems(object obj)
        {
            // Parsing is not awaited, so a read made straight after this POST may still see the
            // old cached value.
            ParseItems(obj);
            return RequestContext.ArchiveLog(obj);
        }

        private dynamic GetObject(string json)
        {
            // Shapes are tried in this order and the first successful parse wins. Text that
            // matches none of them comes back as the string, and ParseItems then ignores it.
            if (json.JsonTryParseTo<JFenvovo>(out JFenvovo fenvovo))
                return fenvovo;
            else if (json.JsonTryParseTo<List<JItemContainer>>(out List<JItemContainer> results))
                return results;
            else if (json.JsonTryParseTo<List<JItemVQT>>(out List<JItemVQT> vqts))
                return vqts;
            else if (json.JsonTryParseTo<List<JItem>>(out List<JItem> items))
                return items;

            return (string)json;
        }

        private void ParseItems(object obj)
        {
            Task.Run(() =>
            {
                try
                {
                    if (obj == null)
                        return;

                    if (obj is string json)
                        obj = GetObject(json);
                    else
                        obj = GetObject(obj.ToString());

                    if (obj is JFenvovo fenvovo)
                        ParseFenvovoItems(fenvovo);
                    else if (obj is List<JItemContainer> containers)
                        ParseJResourceItems(containers);
                    else if (obj is List<JItemVQT> item)
                        ParseJResourceItems(item);
                    else if (obj is List<JItem> items)
                        ParseJResourceItems(items);
                }
                catch (Exception ex)
                {
                    // Logged and swallowed, since nothing observes the background task.
                    WriteLog(ex);
                }
            });
        }

        private void ParseFenvovoItems(JFenvovo fenvovo)
        {
            if (fenvovo == null) return;

            // The lock spans the whole batch, so readers never see half a payload applied. Entries
            // with an empty ID are skipped, and a repeated ID ends with its last entry's values.
            // Unlike the JItemVQT path, this path sets no server timestamp.
            lock (Items)
            foreach (var vqt in fenvovo.Values)
            {
                if (string.IsNullOrEmpty(vqt.ID))
                    continue;

                if (!Items.ContainsKey(vqt.ID))
                    Items[vqt.ID] = new ItemVQT(vqt.Value, JFenvovo.GetQuality(vqt.Quality), JFenvovo.GetTimestamp(vqt.Timestamp));
                else
                {
                    var item = Items[vqt.ID];
                    item.Value = vqt.Value;
                    item.StatusCode = JFenvovo.GetQuality(vqt.Quality);
                    item.SourceTimeStamp = JFenvovo.GetTimestamp(vqt.Timestamp);
                }
            }
        }

        private void ParseJResourceItems(List<JItem> item)
        {
            if (item == null) return;
        }

        private void ParseJResourceItems(List<JItemVQT> vqts)
        {
            if (vqts == null) return;

            lock (Items)
            foreach (var vqt in vqts)
            {
                if (string.IsNullOrEmpty(vqt.ID))
                    continue;

                if (!Items.ContainsKey(vqt.ID))
                    Items[vqt.ID] = new ItemVQT(vqt.Value, vqt.StatusCode.Value, vqt.SourceTimestamp.Value, vqt.ServerTimestamp.Value);
                else
                {
                    var item = Items[vqt.ID];
                    item.Value = vqt.Value;
                    item.StatusCode = vqt.StatusCode.Value;
                    item.SourceTimeStamp = vqt.SourceTimestamp.Value;
                    item.ServerTimeStamp = vqt.ServerTimestamp.Value;
                }
            }
        }

        private void ParseJResourceItems(List<JItemContainer> containers)
        {
            if (containers == null) return;

            foreach (var container in containers)
            {
            }
        }
    }
}
