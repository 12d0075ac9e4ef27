namespace PlugIn
{
    /// <summary>
    /// The kind of a node in a plug-in's address space. The spellings are those the plug-ins and
    /// hosts use (some plug-ins use the upper-case FOLDER, ITEM and METHOD).
    /// </summary>
    public enum ChildType
    {
        Branch,
        Item,
        Method,
        Argument,
        Tag,
        Attribute,
        ItemAttribute,
        NodeItem,
        Event,
        Folder,
        Variable,
        VariableType,
        Property,
        Node,
        Area,
        InternalMethod,
        DataItem,
        DataAttribute,
        Leaf,
        Group,
        HistoricalItem,
        TheItem,
        FOLDER,
        ITEM,
        METHOD
    }
}
