using System.Collections.Generic;

namespace Resources
{
    public interface IJResource
    {

        /// <summary>
        /// This alias is used in API requests, as distinct from Alias, which shortens the resource
        /// name.
        /// </summary>
        string ApiAlias { get; set; }

        /// <summary>
        /// This string indicated the base type of Resource e.g. OPCItem, 'OPCBranch,OPCServer,ExcelAssembly,ExcelFileAssembly,OPCSubscription,OPCSubBranch
        /// </summary>
        string ResourceType { get; set; }             //Identifies the type of Item

        /// <summary>
        /// This string is the 'parent' resource separator
        /// </summary>
        string DirectoryPathSeparator { get; set; }

        /// <summary>
        /// A reference that is an alias to the original 'name' of the resources, typically a resource id intend to reduce the byte length of requests
        /// </summary>
        string Alias { get; set; } //An alternative name for the resources reference e.g. [Devices]DB1.W + n = [2]DB1.W + n 

        /// <summary>
        /// This string represents the alias of the types search defining a base parent types for that particular resources e.g. [Devices]DB1.W.. + 4 = [2]
        /// </summary>
        string BrowsePathAlias { get; set; }  //Identifies the 'Directory Path' that should replace the DriectoryPathSeparatorKnot.

        /// <summary>
        /// Boolean states whether the resources has previously been browsed.
        /// </summary>
        bool? Browsed { get; set; }           //If set to true indicates it's contents have been browsed.

        /// <summary>
        /// A user friendly string of the contents of the identifying field. See <see cref="ItemNameFormat"/> .
        /// </summary>
        string UserFriendlyName { get; set; } //A usernameformat... used as a title in treeview windows search

        /// <summary>
        /// A none quoted version of the orginally 'name' of the resources.
        /// </summary>
        string GetOriginalName { get; set; }       //A non quoted version of the orginally 'name' of the resources.

        /// <summary>
        /// Object used to represent the internal state of resources as it is being built.
        /// </summary>
        object BState { get; set; }           //Object used to represent the internal state of resources as it is being built.

        /// <summary>
        /// Boolean meaning that this particular resources has one or multiple child items
        /// </summary>
        bool? HasItems { get; set; }          //Boolean meaning that this particular resource has one or multiple child items

        /// <summary>
        /// String containing the entire path from the highest level to this particular resources and its identifier.
        /// Used to build a branch but also for its identifier.
        /// </summary>
        string BrowsePath { get; set; }

        /// <summary>
        /// List of list of fields that make up the entire directory path to the lowest child resources.
        /// If this is the lowest level resources this object will be null.
        /// </summary>
        /// i.e List<string> {
        ///      {"[0]"},
        ///      {"Devices", "]"},
        ///      {"[1]"}
        /// }
        /// Thus broken into seperate list items for easy indexing, windows can traverse backwards the trailing portion separated by ]
        List<string> DirectoryPath { get; set; }


        /// <summary>
        /// List<string> where every string is a seperate identifier but this list used in combination builds to 'rebuild' exacting the original data structure. i.e. "[0]","Devices","]","[1]"
        /// Thus broken into seperate list items for easy indexing, windows can traverse backwards the trailing portion separated by ]
        /// </summary>
        List<string> ID { get; set; }

        /// <summary>
        /// If the requested resources contains an error this string can be used to extract a user friendly message describing the error in further detail.
        /// Foe example; if string = "[VirtualHandle1]" error message would read "Virtual Handle 1"
        /// </summary>
        string ErrorMessage { get; set; }

        /// <summary>
        /// If the requested resources contains an error this enumerate can be used to extract the subtype error of the resources.
        /// i.e. VirtualItemError.CalcError
        /// </summary>
        uint? ErrorCode { get; set; }

    }

    /// <summary>
    /// The member names a constant string, so it can be used to compare property-change reports
    /// without any instance.
    /// </summary>
    public struct PropertyChangedType
    {
        /// <summary>
        /// The value matches the member name, so comparing it against nameof(BrowseReport) gives
        /// the same result.
        /// </summary>
        public const string BrowseReport = "BrowseReport";
    }

}
