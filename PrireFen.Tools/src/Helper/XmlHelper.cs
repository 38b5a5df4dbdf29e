using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using PrireFen.Tools.Exceptions;


namespace PrireFen.Tools.Helper {
    ///<summary>
    ///Static helper function class for XML
    ///<para/>
    ///This is a helper class for various XML- functions. 
    ///
    ///</summary>
    public class XmlHelper {
        /// <summary>
        /// The attribute name is shared by the getter and setter, so renaming it changes both what
        /// is read and what is written.
        /// </summary>
        public static readonly string  VERSION_ID_ATTRIBUTE = "versionId";
        /// <summary>
        /// ParseExact with this pattern wants exactly eight digits, so 20240105 parses and
        /// 2024-01-05 or 202415 does not.
        /// </summary>
        public static readonly string STSML_DATE_FORMAT = "yyyyMMdd";
        /// <summary>
        /// H takes one or two digits, so both 20240105 9:05:00 and 20240105 09:05:00 parse, while
        /// minutes and seconds must have two digits.
        /// </summary>
        public static readonly string STSML_DATE_TIME_FORMAT = "yyyyMMdd H:mm:ss";

        ///<summary>
        ///Returns the version ID of an XML document based on the root node.
        ///
        ///If the root node contains versionId attribute, then that value is returned.
        ///Otherwise null will be returned.
        ///</summary>
        ///<param name="element_"> Any element in an XML document</param>
        ///<returns>Version ID of an XML document based on the root node with versionId attribute, otherwise null</returns>
        public static string GetVersionId(XmlElement element_) {
            // HasAttribute is checked first because GetAttribute returns an empty string for a
            // missing attribute, and callers tell "absent" (null) apart from "empty".
            return element_.HasAttribute(VERSION_ID_ATTRIBUTE) ? element_.GetAttribute(VERSION_ID_ATTRIBUTE) : null;
        }

        ///<summary>
        ///Returns the version ID of an XML document based on the root node.
        ///
        ///If the root node contains versionId attribute, then that value is returned.
        ///Otherwise null will be returned.
        ///</summary>
        ///<param name="doc_"> Any XML document</param>
        ///<returns>Version ID of an XML document based on the root node with versionId attribute, otherwise null</returns>
        public static string GetVersionId(XmlDocument doc_) {
            // A document with no root element gives a null DocumentElement, and this call then
            // throws.
            return GetVersionId(doc_.DocumentElement);
        }

        ///<summary>
        ///Sets the version ID of an XML document by creating a new attribute 
        ///for the root node.
        ///
        ///If version_ is null, a versionId attribute would be created with blank string.
        ///</summary>
        ///<param name="doc_"> Any XML document</param>
        ///<param name="version"> Version ID value</param>
        public static void SetVersionId(XmlDocument doc_, string version) {
            // SetAttributeNode replaces any existing versionId attribute, so calling this twice
            // leaves one attribute with the newer value.
            XmlAttribute att = doc_.CreateAttribute(VERSION_ID_ATTRIBUTE);
            att.Value = version;
            doc_.DocumentElement.SetAttributeNode(att);
        }

        ///<summary>
        /// Given an element, return the single child element with the tag name
        /// provided
        ///</summary>
        ///<param name="elem_">element to be searched</param>
        ///<param name="tag_">tag name to be returned</param>
        public static XmlElement GetSingleElementByTagName(XmlElement elem_, string tag_) {
            // GetElementsByTagName searches all descendants, not just direct children, so a
            // matching grandchild also counts.
            XmlNodeList list = elem_.GetElementsByTagName(tag_);
            // Exactly one match is required; both none and two or more throw, so a repeated tag
            // anywhere below the element counts as an error.
            if (list.Count != 1) {
                throw new InfraException("Element not found for tag: " + tag_ + " in document: " + elem_.OuterXml);
            }

            XmlNode node = list[0];
            if (node.NodeType != XmlNodeType.Element) {
                throw new InfraException("Element not found for tag: " + tag_ + " in document: " + elem_.OuterXml);
            }
            return (XmlElement)node;
        }

        ///<summary>
        /// Given an element, return all of the child element with the tag name
        /// provided
        ///</summary>
        ///<param name="elem_">element to be searched</param>
        ///<param name="tag_">tag name to be returned</param>
        public static XmlElement[] GetChildrenByTagName(XmlElement elem_, string tag_)
        {
            XmlNodeList list = elem_.GetElementsByTagName(tag_);

            // An empty result throws instead of returning an empty array, so callers never get a
            // zero-length array back.
            if (list.Count == 0)
            {
                throw new InfraException("Element not found for tag: " + tag_ + " in document: " + elem_.OuterXml);
            }

            XmlElement[] results = new XmlElement[list.Count];

            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i].NodeType != XmlNodeType.Element)
                {
                    throw new InfraException("Element not found for tag: " + tag_ + " in document: " + elem_.OuterXml);
                }
                results[i] = (XmlElement)list[i];
            }
            return results;
        }

        /// <summary>
        /// Returns the first direct child whose Name equals name_, or null. The name match is
        /// case-sensitive, and any node type other than element or document gives null.
        /// </summary>
        public static XmlNode GetChildNodeNamed(XmlNode node_, string name_) {
            XmlNode node = null;
			
            // Only elements and documents are searched, because only these can hold element
            // children that GetOrMakeNode may want to reuse.
            if (node_.NodeType == XmlNodeType.Element || 
               node_.NodeType == XmlNodeType.Document) {
                if (node_.HasChildNodes) {
                    foreach (XmlNode child in node_.ChildNodes) {
                        if (child.Name.Equals(name_)) {
                            node = child;
                            break;
                        }
                    }
                }
            }
			
            return node;
        }

        ///<summary>
        ///Returns all child nodes that match a specific parent path and child name 
        ///to an array list
        ///<para/>
        ///path_ = parent path to a child node,   matchName_ = child name to match, eg. be "Asset"
        ///</summary>
        ///<param name="doc_">Any XML document</param>
        ///<param name="path_">XML parent path</param>
        ///<param name="matchName_">the name of the child node to search for</param>
        public static IList GetChildNodesNamed(XmlNode doc_, string path_, string matchName_) {
            // Path only tells us where to get the candidate node, since the name of the
            // parent may not be the same as the name of the children we're interested in.
            XmlNode nodeCandidate = GetOrMakeNode(doc_, path_);

            ArrayList coll = new ArrayList();

            // Only direct children of the resolved node are compared by name; the node found by
            // path_ is not itself tested.
            foreach (XmlNode node in nodeCandidate.ChildNodes) {
                if (node.Name.Equals(matchName_)) {
                    coll.Add(node);
                }
            }
            return coll;
        }

        /// <summary>
        /// This overload uses real XPath and keeps only element results, so attribute or text
        /// matches of path_ are silently dropped.
        /// </summary>
        public static IList GetChildNodesNamed(XmlNode doc_, string path_) {
            XPathNavigator nav = doc_.CreateNavigator();
            XPathNodeIterator it = nav.Select(path_);
            ArrayList coll = new ArrayList();
            XmlNode node;

            while (it.MoveNext()) {
                if (it.Current.NodeType == XPathNodeType.Element) {
                    // The cast relies on the navigator having been made from an XmlNode, whose
                    // navigator exposes IHasXmlNode.
                    node = ((IHasXmlNode)it.Current).GetNode();
                    coll.Add(node);
                }
            }
            return coll;
        }

        ///<summary>
        ///Finds a node in an XML document 
        /// at a specific xpath. This is different from calling selectSingleNode, because
        /// if the node doesn't exist it will create it.
        ///
        /// Node: The path will be relative to the doc_ node provided by split the path by
        /// slashes, for example:
        ///		root/child1/child2 - will search all of doc_ for a root node, then for child1
        /// node, then for a child2.
        /// 
        /// If you want to make sure paths don't have to start at the document node itself
        /// begin your path_ with a slash, for example :
        ///
        ///		/root/child1/child2 - will search the document for the document element (which
        /// should be named root) before starting to look at child1
        /// elements.
        ///
        ///This method is mostly useful if you want to create documents that will contain
        /// portions of documents from other sources, since it makes it easier to create
        /// the path rather than create each node individually.
        ///
        ///Xpath Reference : http://www.w3.org/TR/xpath
        ///
        ///If all else fails, just use a regular path like "./mynode/foo/bar/baz"
        ///</summary>
        public static XmlNode GetOrMakeNode(XmlNode doc_, string path_) {
            // The path is split on '/' and each step is matched by name only, so predicates, "."
            // or ".." are taken as literal element names.
            char[] sep = {'/'};
            // A leading slash starts the steps at the document that holds doc_.
            string[] xpathSplit = path_.TrimStart(sep).Split(sep);
            XmlNode curNode = (path_.StartsWith("/") && doc_.OwnerDocument != null) ? doc_.OwnerDocument : doc_;
            XmlNode node = curNode;

            foreach (string step in xpathSplit)
            {
                // Each step reuses the first existing child with that name and only creates one
                // when none exists, so repeated calls with the same path do not duplicate nodes.
                node = GetChildNodeNamed(curNode, step);

                if (node == null)
                {
                    XmlDocument currentDocument;
                    // A document is its own owner and its OwnerDocument is null, so it has to be
                    // handled apart when creating elements.
                    if (curNode.NodeType == XmlNodeType.Document)
                    {
                        currentDocument = (XmlDocument)curNode;
                    }
                    else
                    {
                        currentDocument = curNode.OwnerDocument;
                    }

                    XmlElement element = currentDocument.CreateElement(step);
                    curNode.AppendChild(element);
                    node = element;
                }

                curNode = node;
            }

            // An empty path_ still yields one empty step, so a path with no steps never reaches
            // this return.
            return node;
        }


        /// <summary>
        /// Create an element if it does not exist, or return an existing one if it does.
        /// </summary>
        /// <param name="parent_">The parent element.</param>
        /// <param name="elementName">The element name.</param>
        /// <returns>The found (or created) element</returns>
        public static XmlElement GetOrCreateElement(XmlNode parent_, string elementName)
        {
            XmlElement result = null;

            // Get the node's owner document, or the node itself is it's a document.
            XmlDocument ownerDoc = parent_ as XmlDocument;
            if (ownerDoc == null)
            {
                ownerDoc = parent_.OwnerDocument;
            }

            // elementName is read as an XPath expression here but used as a plain element name
            // below, so it must be a simple name for both uses to agree.
            result = parent_.SelectSingleNode(elementName) as XmlElement;
            if (result == null)
            {
                result = ownerDoc.CreateElement(elementName);
                parent_.AppendChild(result);
            }

            return result;
        }

        ///<summary>
        ///<para>
        ///(Utility method)
        ///</para>
        ///<para>
        ///Returns the first node found at a specific xpath in an XML document. If multiple 
        /// nodes are found at the xpath location, only the first node is returned.
        ///</para>
        ///<para>
        ///Node: Path is relative to the node_ provided. So in order to find nodes with names
        ///found on different levels of the tree (root, then child, then grandchild), you 
        ///will actually call this method 3 times.
        ///</para>
        ///<para>
        ///Xpath Example : "root/childA/grandchildB/Name",
        ///                "root/childA/grandchildB/quantityC@Quantity",
        ///                "root/childA/grandchildB/quantityC@Unit"
        ///</para>
        ///<para>
        ///Xpath Reference : http://www.w3.org/TR/xpath
        ///</para>
        ///</summary>
        public static string GetStringValueAtPath(XmlNode doc_, string path_)
        {
            // Create a navigator object
            XPathNavigator nav = doc_.CreateNavigator();

            // Select nodes at this location
            XPathNodeIterator it = nav.Select(path_);

            // Only the first match in document order is used; further matches are ignored.
            if (it.MoveNext())
            {
                // Value of an element is all its descendant text joined together, not only its
                // direct text.
                return it.Current.Value;
            }
            else
            {
                return null;
            }
        }

        ///<summary>
        ///<para>
        ///(Utility method)
        ///</para>
        ///<para>
        ///Returns all nodes found at a specific Xpath in an XML document as a string 
        /// array object. If no nodes are found at that Xpath then null is returned.
        ///</para>
        ///<para>
        ///Node: Path is relative to the node_ provided. So in order to find nodes with names
        ///found on different levels of the tree (root, then child, then grandchild), you 
        ///will actually call this method various times.
        ///</para>
        ///<para>
        ///Xpath Example : "root/childA/grandchildB/Names",
        ///                "root/childA/grandchildB/quantitiesC@Quantity",
        ///                "root/childA/grandchildB/quantitiyC@Unit"
        ///</para>
        ///<para>
        ///Xpath Reference : http://www.w3.org/TR/xpath
        ///</para>
        ///</summary>
        public static string[] GetStringValueListAtPath(XmlNode doc_, string path_)
        {
            // Create a navigator object
            XPathNavigator nav = doc_.CreateNavigator();

            // Select nodes at this location
            XPathNodeIterator it = nav.Select(path_);

            // Count is taken before the loop, and the array is sized from it so that each MoveNext
            // fills one slot.
            string[] res = new string[it.Count];
            int i = 0;

            while (it.MoveNext())
            {
                res[i] = it.Current.Value;
                i++;
            }

            // No match returns null rather than an empty array, so callers must check for null.
            return res.Length > 0 ? res : null;
        }

        ///<summary>
        /// Formats a date into the messaging format
        /// Signature Description: Intend to send only the notification date (the valuation 
        /// date of the products) to the web client. As these dates would be generated by the 
        /// server, the format would ALWAYS be in CCYYMMDD, where CC is Century, YY is Year, 
        /// MM is Month and DD is Day.
        /// </summary>
        public static string XmlFormatStsmlDate(DateTime dateTime_)
        {
            // With no culture given, the current culture's calendar is used, so a non-Gregorian
            // culture would give other year digits.
            return dateTime_.ToString(STSML_DATE_FORMAT);
        }

        ///<summary>
        /// Parses a date from the messaging format yyyymmdd h:mm:ss
        /// Signature Description: Intend to send only the notification date (the valuation 
        /// date of the products) to the web client. As these dates would be generated by the 
        /// server, the format would ALWAYS be in CCYYMMDD, where CC is Century, YY is Year, 
        /// MM is Month and DD is Day.
        /// 
        /// Time extension is added to the format as we also send the date and time of a status
        /// change of an application (For example: Creation of an EdgSSS date and time of when 
        /// the EdgSSS was created)
        /// 
        /// NOTE: This method is invalid if the time in the notification is not in UTC time,
        /// we are still waiting for a confirmation.
        /// </summary>
        public static DateTime XmlParseStsmlDateTime(string s_)
        {
            // Null is turned into the same InfraException as bad text, so callers handle one
            // exception type.
            if (s_ == null)
            {
                throw new InfraException("Invalid date string: " + s_);
            }

            try {
                // A null provider means the current culture is used.
                return DateTime.ParseExact(s_, STSML_DATE_TIME_FORMAT, null);
            } catch (FormatException ex) {
                // Only FormatException is wrapped; the original is kept as the inner exception.
                throw new InfraException("Invalid date string: " + s_, ex);
            }
        }

        ///<summary>
        /// Parses a date from the messaging format (yyyymmdd only)
        ///</summary>
        public static DateTime XmlParseStsmlDate(string s_)
        {
            if (s_ == null) {
                throw new InfraException("Invalid date string: " + s_);
            }

            try {
                return DateTime.ParseExact(s_ , STSML_DATE_FORMAT, null);
            } catch (FormatException ex) {
                throw new InfraException("Invalid date string: " + s_, ex);
            }
        }
    }
}
