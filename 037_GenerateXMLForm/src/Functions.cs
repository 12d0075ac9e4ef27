/*
 * Static helpers that keep a WinForms TreeView and an XML document in step. Each tree node's Tag
 * holds an XElement, and the helpers read and set that element's attributes, find elements by item
 * ID, rebuild IDs from tree paths joined with a chosen delimiter, and add a numeric "-N" suffix to
 * IDs or names that clash. Lookups walk the document in document order and return the first match,
 * so they rely on item IDs being unique. The clipboard helpers check for an XElementString object
 * or data in the clipboard format named "XML Spreadsheet", and can copy the latter's bytes to a
 * file.
 */
using CsvClassLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace GenerateXMLForm
{

    class Functions
    {
        static public XDocument XDocumentSort(XDocument document)
        {
            return null;
        }

        static public XElement XElementSort(XElement element)
        {
            return null;
        }

        /*
         * If node1 exists inside node2
         */
        static public bool ContainsNode(TreeNode node1, TreeNode node2)
        {
            // Walks up from node2's parent one level per call. It returns true when node1 is an
            // ancestor of node2 and false once the root is passed, so a node never contains
            // itself.
            if (node2.Parent == null)
                return false;

            if (node2.Parent.Equals(node1))
                return true;

            // Recursion to Root of one node
            // When item has no parent, top of tree! end of search
            return ContainsNode(node1, node2.Parent);
        }



        /// <summary>
        /// Does nothing if the data has no XML Spreadsheet format. Otherwise that format is read as
        /// a MemoryStream, rewound to the start, and its whole content is written to path,
        /// replacing any existing file.
        /// </summary>
        static public void WriteXMLSpreadsheetFromClipBoard(DataObject retrievedData, string path)
        {
            if (retrievedData.GetDataPresent("XML Spreadsheet"))
            {
                MemoryStream stream = retrievedData.GetData("XML Spreadsheet") as MemoryStream;
                stream.Seek(0, SeekOrigin.Begin);

                using (FileStream fileOut = new FileStream(path,
                    FileMode.Create, FileAccess.Write))
                {
                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, (int)stream.Length);
                    fileOut.Write(bytes, 0, bytes.Length);
                }
            }
        }

        static public bool ClipBoardContainsValidFile()
        {
            // True when the clipboard holds either an XElementString object or XML Spreadsheet
            // data, the two formats this class recognises.
            var retrievedData = (DataObject)Clipboard.GetDataObject();

            return retrievedData.GetDataPresent(typeof(XElementString))
                || retrievedData.GetDataPresent("XML Spreadsheet");

        }



        /// <summary>
        /// Builds an element named by type with the item ID, the name, a System.String data type,
        /// an empty value and Writeable set to True. Only an element of the Item type also gets a
        /// description, e.g. name Temp gives "Temp is type System.String".
        /// </summary>
        static public XElement CreateDeafultElement(string id, string name, string type)
        {
            // Add a little default content to new node

            XElement element = new XElement(type);
            element.SetAttributeValue(AttributeTypes.ItemID, id);
            element.SetAttributeValue(AttributeTypes.Name, name);
            element.SetAttributeValue(AttributeTypes.DataType, "System.String");
            element.SetAttributeValue(AttributeTypes.Value, "");
            element.SetAttributeValue(AttributeTypes.Writeable, "True");

            if (type == ElementTypes.Item)
            {
                element.SetAttributeValue(AttributeTypes.Writeable, "True");
                string desc = $"{element.Attribute(AttributeTypes.Name).Value} is type {element.Attribute(AttributeTypes.DataType).Value}";
                element.SetAttributeValue(AttributeTypes.Description, desc);
            }

            return element;
        }



        /// <summary>
        /// Prefers the ID attribute and falls back to ItemID, so an element carrying both reports
        /// ID; returns null when neither is present.
        /// </summary>
        static public string FetchItemID(XElement element)
        {
            if (element.Attribute(AttributeTypes.ID)?.Value != null)
            {
                return element.Attribute(AttributeTypes.ID).Value;
            }
            else
            {
                return element.Attribute(AttributeTypes.ItemID)?.Value;
            }

        }
        /// <summary>
        /// The node's Tag must be an XElement; a Tag of another type makes the cast throw.
        /// </summary>
        static public string FetchItemID(TreeNode treenode)
        {
            return FetchItemID((XElement)treenode.Tag);
        }



        /// <summary>
        /// Returns null instead of throwing when the attribute is missing.
        /// </summary>
        static public string FetchAttribute(XElement element, string attribute)
        {
            return element.Attribute(attribute)?.Value.ToString();
        }



        /// <summary>
        /// Index 0 for non-items, 2 for items, and 3 for writeable items, because the writeable
        /// check overrides the earlier choice. ItemIsWriteable is false unless the element's name
        /// is ElementTypes.Item.
        /// </summary>
        static public int FetchImageIndex(XElement element)
        {
            int index = element.IsItem() ? 2 : 0;
            index = ItemIsWriteable(element) ? 3 : index;

            return index;
        }



        static public bool ItemIsWriteable(XElement element)
        {
            if (element.Name == ElementTypes.Item)
            {
                // Compares against the exact string "True", so "true" or a missing attribute
                // counts as not writeable.
                return element.Attribute(AttributeTypes.Writeable)?.Value == "True";
            }
            return false;
        }



        /// <summary>
        /// True if any element is an Item with an ID attribute, or if any element of any kind has
        /// an ItemID attribute. An empty document returns false.
        /// </summary>
        static public bool DocumentHasIDAttribute(XDocument document)
        {
            // Descendants yields only elements, so text or comment nodes are skipped.
            foreach (XElement element in document.Descendants())
            {
                if ((element.Name == ElementTypes.Item && element.Attribute(AttributeTypes.ID)?.Value != null)
                    || element.Attribute(AttributeTypes.ItemID)?.Value != null)
                {
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Only overwrites an attribute that already exists, with ID taking precedence over ItemID
        /// as in FetchItemID. An element with neither attribute is left unchanged, so no new ID
        /// attribute is ever added.
        /// </summary>
        static public void SetIDAttribute(string value, XElement element)
        {
            if (element.Attribute(AttributeTypes.ID)?.Value != null)
            {
                element.SetAttributeValue(AttributeTypes.ID, value);
            }
            else if (element.Attribute(AttributeTypes.ItemID)?.Value != null)
            {
                element.SetAttributeValue(AttributeTypes.ItemID, value);
            }
        }



        static public void SetNameAttribute(string value, XElement element)
        {
            element.SetAttributeValue(AttributeTypes.Name, value);
        }



        /// <summary>
        /// Unique means no element in the document has this value as its ItemID; an ID attribute is
        /// not checked.
        /// </summary>
        static public bool CheckUniqueID(XDocument document, string itemID)
        {
            return GetXMLNode(document, itemID) == null;
        }



        /// <summary>
        /// Prefixes every descendant's current ID with newPath and the delimiter, e.g. delimiter
        /// "." and newPath "A" turn child ID "x" into "A.x". The prefix does not accumulate down
        /// the levels, because each level prepends the same newPath to its own old ID. The element
        /// passed in is not changed.
        /// </summary>
        static public void FixNodeID(string delimiter, string newPath, XElement element)
        {
            foreach (XElement node in element.Elements())
            {
                string oldID = FetchItemID(node);
                string newID = String.Join(delimiter, new string[] { newPath, oldID });

                SetIDAttribute(newID, node);

                // One element may have multiple children
                FixNodeID(delimiter, newPath, node);
            }
        }



        /// <summary>
        /// Swaps Path.DirectorySeparatorChar (a backslash on Windows) in the node's FullPath for
        /// the delimiter, e.g. "Root\Tank\Level" with "." becomes "Root.Tank.Level". The result is
        /// written through SetIDAttribute, so it takes effect only if ID or ItemID already exists.
        /// </summary>
        static public void UpdateIndividualNodeID(XElement element, TreeNode leaf, string delimiter)
        {
            string path = leaf.FullPath;
            string formatPath = path.Replace(Path.DirectorySeparatorChar.ToString(), delimiter);

            SetIDAttribute(formatPath, element);
        }



        /// <summary>
        /// Walks the tree node's children depth first. Each child's element is found among the
        /// descendants of xelement by ItemID, its ID is rewritten from its path, and the walk then
        /// descends with that element as the new search root. The lookup for a child runs before
        /// that child's own ID is changed.
        /// </summary>
        static public void UpdateNodeIDbyPath(XElement xelement, TreeNode node, string delimiter)
        {
            foreach (TreeNode child in node.Nodes)
            {

                XElement childElement = GetXMLNode(xelement, child);

                UpdateIndividualNodeID(childElement, child, delimiter);
                UpdateNodeIDbyPath(childElement, child, delimiter);
            }
        }



        static public void UpdateNodeIDbyPath(XDocument document, TreeNode tree_node, string delimiter)
        {
            // For each child, collects every element whose ID equals the parent tree node's ID.
            // The child's element is found and its ID rebuilt from its path only when more than
            // one element shares that ID. Recursion still continues under every child.
            foreach (TreeNode child in tree_node.Nodes)
            {
                // One node may have multiple children

                List<XElement> elements = document.Descendants()
                .Where(item => Functions.FetchItemID(item) == FetchItemID(tree_node)).ToList();

                // if node in document is in the list twice
                if (elements.Count > 1)
                {
                    // GetXElement returns the first element in document order with the child's ID,
                    // so only that one copy is renamed.
                    XElement clicked = GetXElement(document, child);


                    // Execute on one XElement tag

                    UpdateIndividualNodeID(clicked, child, delimiter);
                }


                UpdateNodeIDbyPath(document, child, delimiter);
            }
        }



        /// <summary>
        /// Rewrites ItemID attributes, but not ID, on all descendants by plain string replacement,
        /// e.g. "A.B.C" with "." to "/" becomes "A/B/C". The element passed in is left as is.
        /// </summary>
        static public void ReplaceAllIDDelimiter(string oldDelimiter, string newDelimiter, XElement element)
        {
            foreach (XElement node in element.Elements())
            {
                if (node.Attribute(AttributeTypes.ItemID)?.Value != null)
                {
                    // oldID comes from FetchItemID, which prefers ID, so an element holding both
                    // attributes gets its ItemID rebuilt from the ID value.
                    string oldID = FetchItemID(node);
                    node.SetAttributeValue(AttributeTypes.ItemID, oldID.Replace(oldDelimiter, newDelimiter));
                }

                ReplaceAllIDDelimiter(oldDelimiter, newDelimiter, node);
            }
        }



        /// <summary>
        /// Rebuilds each branch's ItemID with SourceItemID, which swaps the last
        /// delimiter-separated segment for the element's name or its SourceID. The same document
        /// object is returned, changed in place.
        /// </summary>
        static public XDocument ReplaceOPC_ID(bool USE_SOURCE_NAME, string delimiter, XDocument document)
        {
            foreach (var branch in document.Root.Elements())
            {
                // Only direct child elements of the root are rewritten.
                string itemID = SourceItemID((XElement)branch, delimiter, USE_SOURCE_NAME);
                ((XElement)branch).SetAttributeValue(AttributeTypes.ItemID, itemID);
            }

            return document;
        }



        static public string GetTreeNodeAttribute(TreeNode node, string attribute)
        {
            // Returns null for a missing Tag or a missing attribute; a Tag that is not an XElement
            // still throws on the cast.
            return ((XElement)node.Tag)?.Attribute(attribute)?.Value.ToString();
        }



        static public Dictionary<string, XAttribute> GetAttributesDictionary(TreeNode node)
        {
            // Keys are attribute names as strings, including any namespace in braces. Values are
            // the live XAttribute objects, so editing them changes the element.
            Dictionary<string, XAttribute> dictionary = ((XElement)node.Tag).Attributes().
                ToDictionary(item => item.Name.ToString());

            return dictionary;
        }



        static public void SetTreeNodeXAttribute(TreeNode node, string attribute, string value)
        {
            ((XElement)node.Tag).SetAttributeValue(attribute, value);
        }



        static public bool IsType(TreeNode node, string type)
        {
            // Compares the full name string, namespace included, while the XElement overload
            // compares the XName to the string by implicit conversion.
            return ((XElement)node.Tag).Name.ToString() == type;
        }
        static public bool IsType(XElement element, string type)
        {
            return element.Name == type;
        }



        /*
         * If there's another item with the same name. Try to append "-#" of that number
         */
        static public string FixSuffix(string itemID, XElement element)
        {
            // Duplicated already
            while (element.Nodes().Where(item =>
            {
                // Text and other non-element children are skipped, and each child element's ItemID
                // is compared exactly with the candidate.
                XElement node = item as XElement;
                    return node!=null && node.Attribute(AttributeTypes.ItemID).Value == itemID;
            }).
                Any())
            {
                // I can only reason to increment because I forbid renaming
                // There shouldn't be an instance when I find same key twice, especially if I check for unique name
                string[] tokens = itemID.Split('-');

                // Has prefix
                if (tokens.Count() > 1)
                {
                    int digit;

                    // A numeric last token is incremented, e.g. "Pump-3" becomes "Pump-4". A
                    // non-numeric last token, as in "A-B", gets "-2" appended, giving "A-B-2", and
                    // the loop tries again.
                    if(Int32.TryParse(tokens[tokens.Count()-1], out digit))
                    {
                        digit++;
                        itemID = itemID.Replace("-" + tokens[tokens.Count() - 1], "-" + digit);
                    }
                    else
                    {
                        itemID += "-2";
                    }
                }
                else
                {
                    // An ID with no hyphen, e.g. "Pump", becomes "Pump-2".
                    itemID += "-2";
                }
            }

            // The loop ends only once no child holds the candidate, so the returned ID is unique
            // among element's children.
            return itemID;
        }



        static public string FixSuffix(string name, TreeNodeCollection tree)
        {
            // A null collection has nothing to clash with, so the name is returned unchanged.
            if (tree == null)
                return name;

            // Find with false searches only this level, matching each node's Name key rather than
            // its Text.
            while (tree.Find(name, false).Any())
            {

                string[] tokens = name.Split('-');

                // Unlike the XElement overload, a last token containing any ASCII letter is
                // treated as part of the name, so "Tank-A" becomes "Tank-A-2".
                int latestToken = tokens.Count() - 1;

                // Some names don't have suffix
                if (tokens.Count() > 1 && !StringHasLetters(tokens[latestToken]))
                {
                    int digit;

                    // Some names with suffix
                    if (Int32.TryParse(tokens[latestToken], out digit))
                    {
                        digit++;
                        // For example "Tank-2" becomes "Tank-3", and the loop repeats until the
                        // name is free at this level.
                        name = name.Replace("-" + tokens[tokens.Count() - 1], "-" + digit);
                    }
                    else
                    {
                        // A letter-free token that is not an integer, such as "1.5", gets a suffix
                        // appended, giving "V-1.5-2".
                        name += "-2";
                    }
                }
                else
                {
                    // Some names without suffix
                    name += "-2";
                }
            }

            return name;
        }

        
        /// <summary>
        /// True if word contains at least one ASCII letter A-Z or a-z; digits and punctuation alone
        /// give false.
        /// </summary>
        static private bool StringHasLetters(string word)
        {
            return Regex.Matches(word, "[a-zA-Z]").Count > 0;
        }



        /// <summary>
        /// Searches the descendants of elements, not elements itself, for the first element whose
        /// ItemID matches the tree node's ItemID. If the node has no ItemID, the first descendant
        /// that also lacks one matches, because null equals null.
        /// </summary>
        static public XElement GetXMLNode(XElement elements, TreeNode treeNode)
        {
            string ID = GetTreeNodeAttribute(treeNode, AttributeTypes.ItemID);

            foreach (XNode node in elements.DescendantNodes())
            {
                // ID prop should be unique, elements should hold such condition
                if (node is XElement element && element.Attribute(AttributeTypes.ItemID)?.Value == ID)
                {
                    return element;
                }
            }
            return null;
        }




        /// <summary>
        /// Matches on ItemID only. Any exception during the walk gives null, the same result as no
        /// match, which CheckUniqueID reads as unique.
        /// </summary>
        static public XElement GetXMLNode(XDocument document, string itemID)
        {
            try
            {
                foreach (XNode node in document.DescendantNodes())
                {
                    if (node is XElement element && element.Attribute(AttributeTypes.ItemID)?.Value == itemID)
                    {
                        return element;
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }



        /// <summary>
        /// Unlike GetXMLNode, this compares through FetchItemID on both sides, so an ID attribute
        /// takes precedence over ItemID. Errors such as a Tag that is not an XElement return null.
        /// </summary>
        static public XElement GetXElement(XDocument document, TreeNode treeNode)
        {
            try
            {
                string itemID = FetchItemID(treeNode);



                foreach (XNode node in document.DescendantNodes())
                {
                    if (node is XElement element && FetchItemID(element) == itemID)
                    {
                        return element;
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;

        }



        /// <summary>
        /// Same search as the TreeNode overload, but with the ID given directly.
        /// </summary>
        static public XElement GetXElement(XDocument document, string itemID)
        {
            try
            {
                string streamlinedID = itemID;


                foreach (XNode node in document.DescendantNodes())
                {
                    if (node is XElement element && FetchItemID(element) == streamlinedID)
                    {
                        return element;
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;

        }



        /// <summary>
        /// Joins the node's FullPath with dots. With _USE_SOURCE_NAME the node texts are kept;
        /// otherwise the last segment is swapped for the node's own ID, e.g. "Root\Tank" with ID
        /// "T1" gives "Root.T1".
        /// </summary>
        static public string SourceItemID(TreeNode node, bool _USE_SOURCE_NAME)
        {
            if (_USE_SOURCE_NAME)
            {
                return node.FullPath.Replace("\\", ".");
            }

            string[] tokens = node.FullPath.Split('\\');
            tokens[tokens.Count() - 1] = Functions.FetchItemID(node);

            return string.Join(".", tokens);
        }



        /// <summary>
        /// Splits the element's current ID on delimiter and replaces only its last segment: with
        /// the Name attribute when _USE_SOURCE_NAME is set, and with SourceID otherwise. For
        /// example "A.B.old" with name "Level" gives "A.B.Level"; a missing attribute leaves that
        /// segment empty.
        /// </summary>
        static public string SourceItemID(XElement element, string delimiter, bool _USE_SOURCE_NAME)
        {
            if (_USE_SOURCE_NAME)
            {
                string[] itemID = FetchItemID(element).Split(new string[] { delimiter }, StringSplitOptions.None);
                itemID[itemID.Count() - 1] = FetchAttribute(element, AttributeTypes.Name); ;
                return string.Join(delimiter, itemID);
            } else
            {
                string[] itemID = FetchItemID(element).Split(new string[] { delimiter }, StringSplitOptions.None);
                itemID[itemID.Count() - 1] = FetchAttribute(element, AttributeTypes.SourceID);
                return string.Join(delimiter, itemID);
            }
        }

        /// <summary>
        /// Sets ItemID from each node's path via SourceItemID, but only on the direct members of
        /// collection, not their descendants.
        /// </summary>
        static public void WriteItemID(TreeNodeCollection collection, bool _USE_SOURCE_NAME)
        {
            foreach (TreeNode child in collection)
            {
                string itemID = SourceItemID(child, _USE_SOURCE_NAME);
                SetTreeNodeXAttribute(child, AttributeTypes.ItemID, itemID);
            }
        }
    }
}
