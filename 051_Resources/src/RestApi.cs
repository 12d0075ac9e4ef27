using System;

namespace Resources
{
    /// <summary>
    /// Each command carries a trailing '?', so parameters are appended straight after it as a query
    /// string.
    /// </summary>
    public struct RestApiCommands
    {
        public const string Archive = "archive?";
        public const string Browse = "browse?";
        public const string Connect = "connect?";
        public const string File = "file?";
        public const string History = "history?";
        public const string Hmi = "hmi?";
        public const string Ping = "ping?";
        public const string Properties = "properties?";
        public const string Read = "read?";
        public const string Subscribe = "subscribe?";
        public const string Unsubscribe = "unsubscribe?";
        public const string Write = "write?";
    };

    /// <summary>
    /// Parameter names have no '?' or '=', so callers build each pair as name=value joined by
    /// '&amp;'.
    /// </summary>
    public struct RestApiParameters
    {
        public const string Item = "item";                  //name of the item in this parameter set
        public const string Value = "value";                //value to write with this item
        public const string Start = "start";                //start time for the read, read optional time span
        public const string End = "end";                    //end time for the read, if no endtime set time = NOW
        public const string Span = "span";                  //time span for a read with processed data
        public const string Server = "server";              //OPC server to query
        public const string Computer = "computer";          //OPC computer as the server source to query
        public const string Path = "path";                  //Path to data directory file store, if not defined this applies to the executing directory of the application running the service
        public const string Username = "username";          //username login credential
        public const string Password = "password";          //password login credential
        public const string Port = "port";                  //port to open communications on
        public const string Name = "name";                  //name of subscription or browse
        public const string Filter = "filter";              //filter during BROWSE, e.g. DS210.* ==>    DS210 but not DS210-9999
        public const string Rate = "rate";                  //Update rate of OPC
        public const string Processed = "processed";        //True if historical data requested is processed ie an 'average', false if block request
        public const string Subscription = "subscription";  //Identifying string for unsubscribing to items
        public const string File = "file";                  //Identifying string for File
        public const string ID = "id";                      //，a parameter which uniquely identifies the Subscription request.If specified, all items are added to or updated on the identified Subscription. If there is no matching client handle, the subscription is created with this ID.Alphanumeric string, maximum 127 characters, unique per HMI node.
        public const string Max = "max";                    //consume only this number of values returned from HDA read processed.
        public const string Aggregate = "aggregate";        //handling of values during a processed request: Value, Avg, Max, Min, Samples, StdDev
        public const string Separator = "separator";        //Applies to REST read function, used to group items into Columns
        /// <summary>
        /// The wire name is "valuesOnly" in camel case while the member is ValueOnly, so match the
        /// string and not the member name.
        /// </summary>
        public const string ValueOnly = "valuesOnly";       //Flag which indicates that the read operation will return an array of value-only responses rather than a single chunk of JSON quality/value pairs.
        public const string SSL = "ssl";                    //Flag which indicates that the read operation will use a secure protocols for communication. Browsing is the only function that uses this parameter.
        public const string Timeout = "timeout";            //Flag which indicates an http request will use this value in MS to wait caller to respond. Otherwise time us immediate
        /// <summary>
        /// This is the only parameter whose name uses an underscore.
        /// </summary>
        public const string UnlimitedValues = "unlimited_values";   //When true, endtime is increased to point when data is next collected for this item... otherwise.
        public const string Property = "property";          //Identifying string for browse property file request
        public const string Exception = "exception";        //Flag to indicate stream call exceptions to the HMI
        /// <summary>
        /// The time is in UTC nanoseconds, finer than DateTime ticks, which are 100 ns.
        /// </summary>
        public const string SubSeconds = "subseconds";      //Start ticks element in UTC nanoseconds
    };
}
