/*
 * Shared data model and JSON helpers for browsable resources. JResource copies the common fields
 * of a live Resource into a serializable shape, and Construct does the same onto any IJResource.
 * JRootBrowse gathers resources into one map keyed by browse path. The extension methods wrap
 * Newtonsoft.Json in try-style calls that return false instead of throwing, rebuild runtime item
 * properties from their JSON forms, and turn a JsonWrapper's data back into typed resources. They
 * choose each type from the ResourceType string, which the JResource constructor fills with the
 * source's runtime class name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using Resources;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace Resources
{
    public class JResource
    {
        /// <summary>
        /// Optional lets CsvHelper read rows that lack this column, and NullValueHandling.Ignore
        /// drops the property from JSON when it is null; every property below carries the same
        /// pair. Neither constructor sets ApiAlias.
        /// </summary>
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ApiAlias { get; set; }

        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ResourceType { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DirectoryPathSeparator { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Alias { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string BrowsePathAlias { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Browsed { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string UserFriendlyName { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string GetOriginalName { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public object BState { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? HasItems { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string BrowsePath { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public List<string> DirectoryPath { get; set; }
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public uint? ErrorCode { get; set; }

        /// <summary>
        /// ID and ErrorMessage, like ApiAlias and ErrorCode, are never filled from a Resource and
        /// stay null unless a caller sets them.
        /// </summary>
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ID { get; set; } = null;

        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; } = null;

        public JResource() { }

        /// <summary>
        /// ResourceType is the runtime class name, e.g. an EServer gives "EServer", which
        /// TryParseResource later maps back to JServer.
        /// </summary>
        public JResource(Resource resource)
        {
            ResourceType = resource.GetType().Name;
            DirectoryPathSeparator = resource.DirectoryPathSeparator;
            Alias = resource.Alias;
            BrowsePathAlias = resource.BrowsePathAlias;
            Browsed = resource.Browsed;
            UserFriendlyName = resource.UserFriendlyName;
            GetOriginalName = resource.GetOriginalName;
            BState = resource.BState;
            HasItems = resource.HasItems;
            BrowsePath = resource.BrowsePath;
            // Only each path element's Name is kept, so the JSON holds plain strings; a null
            // DirectoryPath makes Select throw.
            DirectoryPath = resource.DirectoryPath.Select(i => i.Name).ToList();
        }
    }

    /// <summary>
    /// Map keyed by BrowsePath, filled with the local entries first and then the others; both lists
    /// must be non-null.
    /// </summary>
    public class JRootBrowse : Dictionary<string, object>
    {
        public JRootBrowse(List<JResource> local, List<JResource> others) : base()
        {
            foreach (var item in local)
            {
                // Dictionary.Add throws on a duplicate or null BrowsePath, so two resources
                // sharing a path, even one local and one from others, stop construction with an
                // exception.
                Add(item.BrowsePath, item);
            }

            foreach (var item in others)
            {
                Add(item.BrowsePath, item);
            }
        }
    }

    public static class JResourceExtensions
    {
        public static JResource CreateFromDatapoolInstance(UAItem item)
        {
            return null;
        }

        /// <summary>
        /// Same field copy as the JResource constructor, applied to any IJResource so other types
        /// get identical values; fields it does not set keep whatever they held.
        /// </summary>
        public static void Construct(this IJResource target, Resource resource)
        {
            target.ResourceType = resource.GetType().Name;
            target.DirectoryPathSeparator = resource.DirectoryPathSeparator;
            target.Alias = resource.Alias;
            target.BrowsePathAlias = resource.BrowsePathAlias;
            target.Browsed = resource.Browsed;
            target.UserFriendlyName = resource.UserFriendlyName;
            target.GetOriginalName = resource.GetOriginalName;
            target.BState = resource.BState;
            target.HasItems = resource.HasItems;
            target.BrowsePath = resource.BrowsePath;
            target.DirectoryPath = resource.DirectoryPath.Select(i => i.Name).ToList();
        }


        /// <summary>
        /// Any exception from JsonWrapper.Parse, including one for malformed or null JSON, yields
        /// false with result left at default.
        /// </summary>
        public static bool ParseToJsonWrapper(this string json, out JsonWrapper result)
        {
            result = default;

            try
            {
                result = JsonWrapper.Parse(json);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attempts to convert a json string to a defined generic type.
        /// </summary>
        public static bool JsonTryParseTo<T>(this string json, out T result)
        {
            result = default(T);

            if (string.IsNullOrEmpty(json))
            {
                return false;
            }

            try
            {
                result = json.JsonParseTo<T>();
            }
            catch (Exception)
            {
                return false;
            }
            
            // JSON text "null" gives a null reference result and so returns false, as does null or
            // empty input; for a non-nullable value type this check is true once parsing succeeds.
            return result != null;
        }

        public static T JsonParseTo<T>(this string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Returns true whenever ToObject does not throw, even if the result is null.
        /// </summary>
        public static bool TryCastTo<T>(this Newtonsoft.Json.Linq.JToken token, out T result)
        {
            result = default;
            
            try
            {
                result = token.ToObject<T>();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attempts to convert a class to a json string.
        /// </summary>
        public static bool TryParseToJson<T>(this T obj, out string json)
        {
            // Goes through the single-argument JsonParse, so a ConditionState is written without
            // null properties; any serialization exception returns false with json null.
            json = default;

            try
            {
                json = obj.JsonParse();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null handling is chosen by runtime type: an Opc.Ua.ConditionState drops null properties,
        /// and anything else uses Newtonsoft defaults.
        /// </summary>
        public static string JsonParse<T>(this T obj)
        {
            switch (obj)
            {
                case Opc.Ua.ConditionState _:
                    return obj.JsonParse(true);
                default:
                    // null binds to the JsonSerializerSettings overload because bool cannot take
                    // null, so this ends in SerializeObject with no settings and no indentation.
                    return obj.JsonParse(null);
            }
        }

        /// <summary>
        /// Converts an object to a json string using the specified serialization settings.
        /// </summary>
        /// <typeparam name="T">The class type to serialize</typeparam>
        /// <param name="obj">The object instance to serialize.</param>
        /// <param name="ignore_null">When 'true' null values are ignored; otherwise, null values are set to 'null'.</param>
        public static string JsonParse<T>(this T obj, bool ignore_null)
        {
            if (ignore_null)
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore };
                return obj.JsonParse(Newtonsoft.Json.Formatting.None, settings);
            }

            // With false this goes back to the single-argument JsonParse, and for a ConditionState
            // that switch sends it to JsonParse(true), so a ConditionState's nulls are always
            // ignored.
            return obj.JsonParse();
        }

        /// <summary>
        /// Converts an object to a json string using the specified serialization settings.
        /// </summary>
        /// <typeparam name="T">The class type to serialize</typeparam>
        /// <param name="obj">The object instance to serialize.</param>
        /// <param name="settings">The serialization settings.</param>
        public static string JsonParse<T>(this T obj, Newtonsoft.Json.JsonSerializerSettings settings)
        {
            return obj.JsonParse(Newtonsoft.Json.Formatting.None, settings);
        }

        /// <summary>
        /// Converts an object to a json string using the specified serialization settings.
        /// </summary>
        /// <typeparam name="T">The class type to serialize</typeparam>
        /// <param name="obj">The object instance to serialize.</param>
        /// <param name="format">The formatting of the output.</param>
        /// <param name="settings">The serialization settings.</param>
        public static string JsonParse<T>(this T obj, Newtonsoft.Json.Formatting format, Newtonsoft.Json.JsonSerializerSettings settings)
        {
            // A null settings object selects the overload without settings instead of passing null
            // through.
            return settings == null 
                ? Newtonsoft.Json.JsonConvert.SerializeObject(obj, format) 
                : Newtonsoft.Json.JsonConvert.SerializeObject(obj, format, settings);
        }
        
        /// <summary>
        /// Prefixes "System." when missing, so "Int32" becomes "System.Int32" and resolves to int.
        /// Type.GetType is case-sensitive and returns null for unknown names, e.g. "int" becomes
        /// "System.int" and yields null.
        /// </summary>
        private static Type GetDataType(string datatype) => Type.GetType(datatype.StartsWith("System.") ? datatype : "System." + datatype);

        #region ItemVQT
        public static ItemContainer Convert(this JItemContainer source, EItem item)
        {
            // The object initializer runs after the constructor, so StatusCode ends up as an
            // Opc.Ua.StatusCode built from the source's numeric code, whatever the constructor
            // stored.
            return new ItemContainer(item, source.Value, source.StatusCode, source.SourceTimeStamp, source.ServerTimeStamp)
            {
                StatusCode = new Opc.Ua.StatusCode(source.StatusCode)
            };
        }

        public static ItemProperties Convert(this JItemProperties source)
        {
            // Missing nullable fields fall back to defaults: update rate 1000, not writeable,
            // quality and ResultID 0, UseStatusCode and Validated false, buffer size 0.
            var item = new ItemProperties();
            item.UpdateRate = source.UpdateRate ?? 1000;
            item.Writeable = source.Writeable ?? false;
            item.SetQuality(source.StatusCode ?? 0);
            item.ResultID = source.ResultID ?? 0;
            item.Value = source.Value;
            // The timestamps are read with .Value, so they must be present or an
            // exception is thrown.
            item.SourceTimestamp = source.SourceTimestamp.Value;
            item.ServerTimestamp = source.ServerTimestamp.Value;
            item.UseStatusCode = source.UseStatusCode ?? false;

            // The UA status code is built only when UseStatusCode is true, and then StatusCode
            // must be present or .Value throws.
            if (source.UseStatusCode ?? false)
            {
                item.StatusCode = new Opc.Ua.StatusCode(source.StatusCode.Value);
            }

            // An empty or missing DataType leaves the ItemProperties default untouched; an unknown
            // name sets DataType to null through GetDataType.
            if (!string.IsNullOrEmpty(source.DataType))
            {
                item.DataType = GetDataType(source.DataType);
            }

            item.Description = source.Description;
            item.Validated = source.Validated ?? false;
            item.BufferSize = source.BufferSize ?? 0;

            return item;
        }

        /// <summary>
        /// An item with null Properties makes Convert throw on its first field read.
        /// </summary>
        public static ItemProperties GetItemProperties(this JItem item) => item.Properties.Convert();
        #endregion

        #region Wrapper
        /// <summary>
        /// Parses the dynamic JData of a wrapper to a list of resources including, servers, branches, items, itemVQTs.
        /// </summary>
        public static List<JResource> ParseResources(this JsonWrapper source)
        {
            // Entries that fail TryParseResource are skipped silently, so the result may be
            // shorter than JData or empty.
            var results = new List<JResource>();

            foreach (var token in source.JData.Children())
            {
                if (token.TryParseResource(out var res))
                {
                    results.Add(res);
                }
            }

            return results;
        }

        /// <summary>
        /// Parses a token to a JResource.
        /// </summary>
        public static bool TryParseResource(this Newtonsoft.Json.Linq.JToken token, out JResource resource)
        {
            resource = null;

            try
            {
                // A missing ResourceType key, or a token that cannot be indexed by name, throws
                // here and is caught, giving false.
                switch (token["ResourceType"].ToString())
                {
                    // Each group lists several type names that all produce the same J class.
                    case "EWorkGroup":
                    case "JWorkgroup":
                        resource = token.ToObject<JWorkgroup>();
                        break;
                    case "ENetwork":
                    case "JNetwork":
                        resource = token.ToObject<JNetwork>();
                        break;
                    case "EComputer":
                    case "JComputer":
                        resource = token.ToObject<JComputer>();
                        break;
                    case "OPCServer":
                    case "UAServer":
                    case "EServer":
                    case "JServer":
                        resource = token.ToObject<JServer>();
                        break;
                    case "OPCBranch":
                    case "UABranch":
                    case "EBranch":
                    case "JBranch":
                        resource = token.ToObject<JBranch>();
                        break;
                    case "OPCItem":
                    case "UAItem":
                    case "EItem":
                    case "JItem":
                        resource = token.ToObject<JItem>();
                        break;
                    default:
                        // Unlisted names are matched by lowercase substring in the order server,
                        // branch, item. So "MqttItem" gives a JItem, and a name containing both
                        // "server" and "item" gives a JServer. Network, workgroup and computer
                        // names outside the list give false.
                        var check = token["ResourceType"].ToString().ToLower();
                        if (check.Contains("server")) resource = token.ToObject<JServer>();
                        else if (check.Contains("branch")) resource = token.ToObject<JBranch>();
                        else if (check.Contains("item")) resource = token.ToObject<JItem>();
                        break;
                }
            }
            catch (Exception)
            {
            }

            // The empty catch swallows every failure, so problems show only as a false return with
            // resource null.
            return resource != null;
        }

        /// <summary>
        /// A null array returns null instead of throwing; an empty array gives an empty string.
        /// </summary>
        public static string SafeJoin(this string[] array, string separator = ",")
        {
            return array == null ? null : string.Join(separator, array);
        }

        /// <summary>
        /// Each character the platform rejects in file names is replaced, e.g. on Windows "a/b:c"
        /// becomes "a.b.c". A null value throws, and a null replacement removes the characters.
        /// </summary>
        public static string ReplaceInvalidCharacters(this string value, string replacement = ".")
        {
            foreach (var c in System.IO.Path.GetInvalidFileNameChars())
            {
                value = value.Replace(c.ToString(), replacement);
            }

            return value;
        }
        #endregion
    }
}
