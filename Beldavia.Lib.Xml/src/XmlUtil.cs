using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using Beldavia.Lib.Text;

namespace Beldavia.Lib.Xml
{
	/// <summary>
	/// Utility methods for XML.
	/// 
	/// The methods for getting and setting attributes and properties in this library
	/// offers you to following advantages of the .Net implementations of GetAttribute():
	/// - No need to handle empty-handed results in your code, e.g:
	///   (doc.GetAttribute("aX") == null) ? "NONE" : doc.GetAttribute("aX").Value;
	/// </summary>
	public class XmlUtil
	{
		#region string constants 

		/// <summary>
		/// The string "true" previously declared constant that can be used everywhere as it is a string literal which is interned
		/// </summary>
		public const string True = "true";

		/// <summary>
		/// The string "false" previously declared constant that can be used everywhere as it is a string literal which is interned
		/// </summary>
		public const string False = "false";

        #endregion

        #region Methods

        ///<summary>
        ///Check if a node has an attribute with the corresponding name
        ///</summary>
        ///<param name="node">The node which should maybe have the attribute</param>
        ///<param name="name">The name of the attribute that may or may not exist</param>
        ///<returns>True if the the node has the attribute</returns>
        ///<exception cref="ArgumentNullException">Node is null</exception>
        ///<exception cref="ArgumentException">node has no attributes</exception>
        public static bool AttributeExists(XmlNode node, string name)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node.Attributes == null)
            {
                throw new ArgumentException("The supplied node has no Attributes", "node");
            }

            XmlNode att = node.Attributes.GetNamedItem(name);
            return att != null;
        }


        /// <summary>
        /// Gets an attribute node by name
        /// </summary>
        /// <param name="node">The node with the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <returns>The attribute node, null if the node or the attribute is missing</returns>
        public static XmlNode GetAttibute(XmlNode node, string name)
        {
            if (node == null || node.Attributes == null)
            {
                return null;
            }
            return node.Attributes.GetNamedItem(name);
        }

        /// <summary>
        /// Get the value of an attribute, or an empty string if it is missing
        /// </summary>
        /// <param name="node">The node with the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <returns>The value as a string</returns>
        public static string GetAttributeValue(XmlNode node, string name)
        {
            return GetAttributeValue(node, name, "");
        }

        /// <summary>
        /// Get the value of an attribute
        /// </summary>
        /// <param name="node">The node with the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <param name="defaultValue">The default value, should the node be null or the
        /// attribute be missing</param>
        /// <returns>The value as a string</returns>
        public static string GetAttributeValue(XmlNode node, string name, string defaultValue)
        {
            XmlNode attrib = GetAttibute(node, name);
            if (attrib == null)
            {
                return defaultValue;
            }
            return attrib.Value;
        }

        /// <summary>
        /// Get the value of an attribute as an integer
        /// </summary>
        /// <param name="node">The node with the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <returns>The parsed value</returns>
        public static int GetAttributeValueAsInt(XmlNode node, string name)
        {
            // A missing attribute gives "", so int.Parse throws a FormatException instead of
            // returning a default.
            return int.Parse(GetAttributeValue(node, name));
        }

        /// <summary>
        /// Get the value of an attribute as an integer
        /// </summary>
        /// <param name="node">The node with the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <param name="defaultValue">Returned when the value is missing or cannot be parsed</param>
        /// <returns>The parsed value or the default value</returns>
        public static int GetAttributeValueAsInt(XmlNode node, string name, int defaultValue)
        {
            string value = GetAttributeValue(node, name);
            // Missing attributes give an empty string, which returns the default instead of
            // failing the parse.
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            int tryValue;
            if (!int.TryParse(value, out tryValue))
            {
                return defaultValue;
            }
            return tryValue;
        }

        /// <summary>
        /// Get the value of an attribute as a DateTime
        /// </summary>
        /// <param name="node">The node with the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <returns>The parsed value</returns>
        public static DateTime GetAttributeValueAsDateTime(XmlNode node, string name)
        {
            return DateTime.Parse(GetAttributeValue(node, name));
        }

        /// <summary>
        /// Get the value of an attribute as a DateTime
        /// </summary>
        /// <param name="node">The node with the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <param name="defaultValue">Returned when the value cannot be parsed</param>
        /// <returns>The parsed value or the default value</returns>
        public static DateTime GetAttributeValueAsDateTime(XmlNode node, string name, DateTime defaultValue)
        {
            DateTime tryValue;
            // A missing attribute gives "", which fails TryParse and so returns the default.
            if (!DateTime.TryParse(GetAttributeValue(node, name), out tryValue))
            {
                return defaultValue;
            }
            return tryValue;
        }

        /// <summary>
        /// Get the value of an attribute as a boolean
        /// </summary>
        /// <param name="node">The node with the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <returns>The parsed value</returns>
        public static bool GetAttributeValueAsBool(XmlNode node, string name)
        {
            return bool.Parse(GetAttributeValue(node, name));
        }

        /// <summary>
        /// Sets a given attribute to a given value
        /// </summary>
        /// <param name="node">The node which should get a new value for attribute</param>
        /// <param name="attrName">The attributes name as text</param>
        /// <param name="attrValue">The attributes new value</param>
        /// <exception cref="ArgumentNullException">When node or attrName is a null reference</exception>
        /// <exception cref="ArgumentException">attrName is an empty string or node isn't an XmlElement</exception>
        public static void SetAttribute(XmlNode node, string attrName, string attrValue)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (!(node is XmlElement))
            {
                throw new ArgumentException("node is not an XmlElement", "node");
            }
            if (String.IsNullOrEmpty(attrName))
            {
                if (attrName == null) { throw new ArgumentNullException("attrName"); }
                throw new ArgumentException("Cannot be an emtpy string", "attrName");
            }

            // A null value removes the attribute, so callers can clear an attribute through the
            // same method.
            if (attrValue == null)
            {
                // Remove attribute
                ((XmlElement)node).RemoveAttribute(attrName);
            }
            else
            {
                ((XmlElement)node).SetAttribute(attrName, attrValue);
            }
        }

        /// <summary>
        /// Removes an attribute in an XmlNode
        /// </summary>
        /// <param name="node">The node with the attribute</param>
        /// <param name="name">The name of the attribute to remove</param>
        /// <exception cref="ArgumentNullException">node is a null reference</exception>
        /// <exception cref="ArgumentException">When the XmlNode is of a type that doesn't
        /// allow attributes or the XmlNode doesn't have any attributes</exception>
        public static void RemoveAttribute(XmlNode node, string name)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (node.Attributes == null)
            {
                throw new ArgumentException("The supplied node doesn't have any attributes", "node");
            }
            node.Attributes.RemoveNamedItem(name);
        }

        /// <summary>
        /// Creates elements according to the supplied path  
        /// 
        /// All missing elements will be created, attributes however will only be created at the last element
        /// only using the last attribute value found.
        /// 
        /// Supported XPath subset
        /// - Conditions
        /// - Notifications of existence
        /// 
        /// NOT supported
        /// - Self and parent azis
        /// - Attributes in the middle of a path
        /// </summary>
        /// <param name="doc">The document in which the elements are created</param>
        /// <param name="elementPath">The path of the elements to locate or create</param>
        /// <example>CreateElement(doc, "element/element2/element3[@att = 'a' and not @att1='b'");</example>
        /// <returns>The last node located or created by the path</returns>
        /// <exception cref="ArgumentException">elementPath is invalid</exception>
        /// <exception cref="ArgumentNullException">elementPath or doc is a null reference</exception>
        public static XmlNode CreateElement(XmlDocument doc, string elementPath)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }
            if (elementPath == null)
            {
                throw new ArgumentNullException("elementPath");
            }

            StringTokenizer s = new StringTokenizer();
            s.GroupingTokens.Add(new GroupToken("[", "]", true));
            s.GroupingTokens.Add(new GroupToken("\"", "\"", false));
            s.GroupingTokens.Add(new GroupToken("'", "'", false));
            s.Delimiters = new string[] { "/" };

            s.Source = elementPath;
            string[] path = s.Split();

            XmlNode currentNode = doc; 

            for (int pi = 0; pi < path.Length; pi++)
            {
                string xpathPart = path[pi];

                XmlNode child = null;
                // Empty segments, such as those from a leading or doubled "/", are skipped, so
                // "/a//b" resolves the same as "a/b".
                if (xpathPart.Length > 0)
                {
                    // Each step is first tried as XPath relative to the current node, so existing
                    // elements that match the conditions are reused and only missing ones are
                    // created.
                    child = currentNode.SelectSingleNode(xpathPart);
                    if (child == null)
                    {
                        // An "@name" step adds an empty attribute, and a later step then starts
                        // from that attribute; only an element can hold it.
                        if (xpathPart.StartsWith("@"))
                        {
                            //New attribute
                            XmlElement parentElement = currentNode as XmlElement;
                            if (parentElement == null)
                            {
                                throw new ApplicationException(string.Format("Node {0} of type {1} is not an element and can therefore not contain child elements or attributes matched by the xpath {2}", currentNode.Name, currentNode.NodeType, string.Join("/", path, pi, path.Length - pi)));
                            }
                            XmlAttribute attr = doc.CreateAttribute(xpathPart.Substring(1));
                            parentElement.Attributes.Append(attr);
                            child = attr;
                        }
                        else
                        {
                            //New element
                            Match m = Regex.Match(xpathPart, "([^\\[]*)");
                            
                            if (m.Success)
                            {
                                string name = m.Groups[0].Value;
                                XmlElement el = doc.CreateElement(name);
                                currentNode.AppendChild(el);

                                m = Regex.Match(xpathPart, "\\[(.*)\\]");
                                if (m.Success)
                                {
                                    //Conditions
                                    string conditions = m.Groups[0].Value;
                                    // Each match reads one condition as an optional "not",
                                    // "@attr", "=" and a quoted or bare value, followed by an
                                    // optional "and"/"or" joiner. For "[@a='x' and not @b='y']"
                                    // this sets a="x" and does not set b.
                                    m = Regex.Match(conditions, @"((?:not)?)\s?@([^\s=]+)\s?=\s?((?:\'[^\']*\')|(?:""[^""]*"")|(?:[^\s\]]*))\s*([^\s\]]+)?", RegexOptions.IgnoreCase);
                                    while (m.Success)
                                    {
                                        string notToken = m.Groups[1].Value;
                                        string attrToken = m.Groups[2].Value;
                                        string attrValue = m.Groups[3].Value;
                                        if (Regex.IsMatch(attrValue, "^(['\"]).*?\\1$"))
                                        {
                                            //Eliminating ' and "s
                                            attrValue = attrValue.Substring(1, attrValue.Length - 2);
                                        }
                                        string union = m.Groups[4].Value;

                                        string unionLower = union.ToLower().Trim();
                                        switch (unionLower)
                                        {
                                            case "and":
                                            case "or":
                                            case "":
                                                break;
                                            default:
                                                // The new element is taken out again before
                                                // throwing, so an unsupported joiner leaves the
                                                // document as it was for this step; elements made in
                                                // earlier steps stay.
                                                currentNode.RemoveChild(el);
                                                throw new ArgumentException(String.Format("The elementpath doesn't support condition {0} in \"{1}\"", union, conditions), "elementPath");
                                        }

                                        if (notToken.Length == 0)
                                        {
                                            el.SetAttribute(attrToken, attrValue);
                                        }

                                        //One condition done
                                        m = m.NextMatch();
                                    }
                                }
                                child = el;
                            }
                        }
                    }
                    if (child == null)
                    {
                        // Reached when the regex finds no name to use; the message shows the path
                        // up to and including the failing step.
                        throw new ArgumentException("Unable to locate/create node " + string.Join("/", path, 0, pi + 1));
                    }
                    else
                    {
                        currentNode = child;
                    }
                }
            }
            return currentNode;
        }

        /// <summary>
        /// Appends a child node to the parent
        /// </summary>
        /// <param name="parent">The node that will receive 
        /// the child</param>
        /// <param name="name">The name of the new child</param>
        /// <exception cref="ArgumentException">Cannot defined the document of the parent</exception>
        public static XmlNode AddChildNode(XmlNode parent, string name)
        {
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;

            if (doc == null)
            {
                throw new ArgumentException("Cannot get document of parent node.", "parent");
            }
            XmlNode child = doc.CreateElement(name);

            return parent.AppendChild(child);
        }

        /// <summary>
        /// Clones the child of a parent node and adds it before the siblings
        /// </summary>
        /// <param name="parentNode">The parent node</param>
        /// <param name="node">The node to clone and add to the parent</param>
        /// <param name="deepCopy">If true a deep copy is done, otherwise a swallow copy is done</param>
        /// <exception cref="ArgumentException">Parentnodes document cannot be defined, or
        /// destination doesn't have a OwnerDocument</exception>
        /// <returns>The new child</returns>
        public static XmlNode CloneNode(XmlNode parentNode, XmlNode node, bool deepCopy)
        {
            return CloneNode(parentNode, node, null, deepCopy, null, ElementInsertPosition.Last);
        }

        /// <summary>
        /// Clones the child of a parent node and adds it before the siblings
        /// </summary>
        /// <param name="parentNode">The parent node</param>
        /// <param name="node">The node to clone and add to the parent</param>
        /// <param name="lastSibling">Last sibling or the reference for inserting before or after</param>
        /// <param name="deepCopy">If true a deep copy is done, otherwise a swallow copy is done</param>
        /// <param name="ignoreAttributeNames">Names of attributes that should not be copied</param>
        /// <param name="elementInsertPosition">Where in the parent the new child is inserted</param>
        /// <exception cref="ArgumentException">Parentnodes document cannot be defined, or
        /// destination doesn't have a OwnerDocument</exception>
        /// <exception cref="ArgumentNullException">elementInsertPosition is ElementInsertPosition.AfterSibling but no sibling was found</exception>
        /// <returns>The new child</returns>
        public static XmlNode CloneNode(XmlNode parentNode, XmlNode node, XmlNode lastSibling, bool deepCopy, string[] ignoreAttributeNames, ElementInsertPosition elementInsertPosition)
        {
            // The XML declaration is never copied, because a second declaration inside a document
            // is not valid.
            if (node.NodeType == XmlNodeType.XmlDeclaration)
            {
                return null;
            }

            MergeNodeHelper nodeHelper = new MergeNodeHelper(node);

            // Nodes switched off by _if or _unless, and nodes marked DoNotAddIfMissing, produce no
            // clone, and null is returned for them.
            if (!nodeHelper.DoMerge)
            {
                return null;
            }

            if (nodeHelper.ElementAction == ElementAction.DoNotAddIfMissing)
            {
                return null;
            }

            if (lastSibling == null)
            {
                if (elementInsertPosition == ElementInsertPosition.AfterSibling)
                {
                    throw new ArgumentNullException("lastSibling", "elementInsertPosition is set to afterSibling, but no sibling was found");
                }
                // With no sibling to anchor on, the AfterSibling bit is cleared so that a combined
                // flag value falls back to First or Last instead of calling InsertAfter with null.
                elementInsertPosition &= ~ElementInsertPosition.AfterSibling;
            }

            XmlDocument doc = parentNode as XmlDocument ?? parentNode.OwnerDocument;

            if (doc == null)
            {
                throw new ArgumentException("Cannot get document of parent node.", "parentNode");
            }

            // The node is inserted before its value or attributes are filled in, so a later
            // exception leaves an empty node in the parent.
            XmlNode newChild = doc.CreateNode(node.NodeType, node.LocalName, node.NamespaceURI);

            //Gain control of the insert position
            if ((elementInsertPosition & ElementInsertPosition.AfterSibling) > 0)
            {
                parentNode.InsertAfter(newChild, lastSibling);
            }
            else if ((elementInsertPosition & ElementInsertPosition.First) > 0 && parentNode.FirstChild != null)
            {
                parentNode.InsertBefore(newChild, parentNode.FirstChild);
            }
            else
            {
                parentNode.AppendChild(newChild);
            }

            switch (node.NodeType)
            {
                case XmlNodeType.Text:
                    XmlText txt = node as XmlText;
                    if (txt == null)
                    {
                        throw new System.Xml.Schema.XmlSchemaException("XmlNode is of type Text but couldn't be converted to an XmlText object");
                    }
                    newChild.Value = txt.Value;
                    break;
                case XmlNodeType.Comment:
                    XmlComment cmt = node as XmlComment;
                    if (cmt == null)
                    {
                        throw new System.Xml.Schema.XmlSchemaException("XmlNode is of type Comment but couldn't be converted to an XmlComment instance");
                    }
                    newChild.Value = cmt.Value;
                    break;
                case XmlNodeType.CDATA:
                case XmlNodeType.ProcessingInstruction:
                    newChild.Value = node.Value;
                    break;
                case XmlNodeType.Element:
                    //Clone attributes
                    if (node.Attributes != null)
                    {
                        AddXmlAttributes(newChild, node.Attributes, true, ignoreAttributeNames);
                    }
                    if (deepCopy)
                    {
                        for (int i = 0; i < node.ChildNodes.Count; i++)
                        {
                            // Set lastSibling to null to insert after last one
                            CloneNode(newChild, node.ChildNodes[i], null, true, ignoreAttributeNames, ElementInsertPosition.Last);
                        }
                    }
                    break;
                case XmlNodeType.Attribute:
                    //Do nothing
                    break;
            }
            return newChild;
        }

        /// <summary>
        /// Retrieves a child of the parent that matches the target
        /// </summary>
        /// <param name="parent">The parent node</param>
        /// <param name="target">The target to seek for</param>
        /// <returns>The matched child, null if not found</returns>
        public static XmlNode GetXmlNode(XmlNode parent, XmlNode target)
        {
            return GetXmlNode(parent, target, null);
        }

        /// <summary>
        /// Retrieves a child of the parent that matches the target
        /// </summary>
        /// <param name="parent">The parent node</param>
        /// <param name="target">The target to seek for</param>
        /// <param name="ignoreAttributeNames">Names of attributes that should not be considered in the match</param>
        /// <returns>The matched child, null if not found</returns>
        public static XmlNode GetXmlNode(XmlNode parent, XmlNode target, string[] ignoreAttributeNames)
        {
            XmlNodeList nodes = SelectMatchingNodes(parent, target);
            
            foreach (XmlNode node in nodes)
            {
                bool isMatch = IsMatch(target, node, ignoreAttributeNames);
                if (isMatch)
                    return node;
            }
            return null;
        }

        private static bool IsMatch(XmlNode a, XmlNode b, IList<string> ignoreAttributeNames)
        {
            // A node without an attribute collection, such as text, matches any candidate.
            if (a.Attributes == null)
            {
                return true;
            }

            // Only the target's attributes are compared, case-insensitively, so a candidate with
            // extra attributes still matches, and an attribute missing on the candidate counts as
            // equal to an empty value.
            foreach (XmlAttribute att in a.Attributes)
            {
                if (ignoreAttributeNames != null && ignoreAttributeNames.Any(name => att.Name == name))
                {
                    continue;
                }

                string af = GetAttributeValue(a, att.Name);
                string bf = GetAttributeValue(b, att.Name);
                
                if (!String.Equals(af, bf, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a list of xml elements connected to a parent with the specified name
        /// </summary>
        /// <param name="parent">The parent xml element of the xml element you are looking for</param>
        /// <param name="target">The xml element you are looking for</param>
        /// <returns>An XmlNodeList.</returns>
        public static XmlNodeList SelectMatchingNodes(XmlNode parent, XmlNode target)
        {
            XmlNamespaceManager nsmgr = null;
            // A namespaced target gets a private "mp" prefix, because an XPath name without a
            // prefix only matches elements outside any namespace.
            string targetName = target.Name;
            if (!string.IsNullOrEmpty(target.NamespaceURI))
            {
                targetName = "mp:" + target.LocalName;
                NameTable table = new NameTable();
                nsmgr = new XmlNamespaceManager(table);
                nsmgr.AddNamespace("mp", target.NamespaceURI);
            }
            // Only direct children of parent with the same name are candidates.
            return parent.SelectNodes(targetName, nsmgr);
        }

        /// <summary>
        /// Merges an XML string into another
        /// </summary>
        /// <param name="destXml">The xml that the source xml will be merged into</param>
        /// <param name="srcXml">The xml to merge</param>
        /// <returns>A string containing the resulting xml from the merging</returns>
        /// <example>MergeXml(&lt;task&gt;&lt;action&gt;Read&lt;/action&gt;&lt;/task&gt;, &lt;task&gt;&lt;comment&gt;Remember to close&lt;/comment&gt;&lt;/task&gt;)
        /// will return &lt;task&gt;&lt;action&gt;Read&lt;/action&gt;&lt;comment&gt;Remember to close&lt;/comment&gt;&lt;/task&gt;</example>
        /// <exception cref="ApplicationException">Merge failed</exception>
        public static string MergeXml(string destXml, string srcXml)
        {
            XmlDocument dest = new XmlDocument();
            XmlDocument src = new XmlDocument();

            dest.LoadXml(destXml);
            src.LoadXml(srcXml);

            if (!MergeXml(dest.DocumentElement, src.DocumentElement))
            {
                throw new ApplicationException("Merge failed");
            }

            // UTF-8 without a byte order mark, so the returned string can be loaded again.
            Encoding enc = new UTF8Encoding(false);

            MemoryStream stream = new MemoryStream();
            using (XmlTextWriter xmlWriter = new XmlTextWriter(stream, enc))
            {
                xmlWriter.Formatting = Formatting.Indented;
                dest.Save(xmlWriter);
            }
            return enc.GetString(stream.ToArray());
        }

        /// <summary>
        /// This method sets the value of the destination node, based on the source node.
        /// If the source node has a "_valueAttributes" attribute, the value of this is used in destination nodes' attribute.
        /// This mechanism makes the method able to compare the value of e.g. a workItem requirement against an actual measured value
        /// </summary>
        /// <param name="dest">The destination node which should be updated</param>
        /// <param name="src">The source node which maybe has </param>
        /// <returns>True if the merge succeeded</returns>
        public static bool MergeXml(XmlNode dest, XmlNode src)
        {
            MergeNodeHelper srcHelper = new MergeNodeHelper(src);

            // Attributes of the root are updated before its children are merged, so a
            // RemoveChildren action on the root still gets its value attributes applied first.
            UpdateAttributeValues(srcHelper, dest);

            MergeResult result = InnerMergeXml(srcHelper, dest);
            return result.Success;
        }

        private static MergeResult InnerMergeXml(MergeNodeHelper srcHelper, XmlNode dest)
        {
            if ((srcHelper.ElementAction & ElementAction.RemoveChildren) > 0)
            {
                // RemoveChildren clears every child of dest, keeping its attributes, and skips the
                // rest of the source subtree, so no children of this source node are merged and no
                // comments are carried over.
                while (dest.HasChildNodes) dest.RemoveChild(dest.FirstChild);
                return new MergeResult() {Success = true, RemoveParent = false};
            }
            
            XmlNode lastSibling = null;

            //Until we get a comment that matches the current, we'll postpone adding
            //comments
            List<XmlComment> commentsToAdd = new List<XmlComment>();

            foreach (XmlNode child in srcHelper.Node.ChildNodes)
            {
                MergeNodeHelper childHelper = new MergeNodeHelper(child);
                if (!childHelper.DoMerge) continue;

                if (child.NodeType == XmlNodeType.Text)
                {
                    // Text replaces the whole content of dest, so comments gathered before it have
                    // nowhere to attach and are dropped.
                    commentsToAdd.Clear();
                    XmlText cText = child as XmlText;
                    if (cText == null)
                    {
                        throw new System.Xml.XmlException("child has NodeType Text but is no XmlText");
                    }
                    // Only a destination with zero or one child can take text; removing the children
                    // below would otherwise discard several destination nodes without warning.
                    if (dest.ChildNodes.Count > 1)
                    {
                        throw new NotImplementedException("Cannot merge text into destination with more than one item");
                    }

                    while (dest.HasChildNodes) dest.RemoveChild(dest.FirstChild);

                    if (dest.OwnerDocument == null)
                    {
                        throw new ArgumentException("Destination node has no OwnerDocument", "dest");
                    }
                    XmlText newChild = dest.OwnerDocument.CreateTextNode(cText.Value);
                    dest.AppendChild(newChild);
                    lastSibling = newChild;
                }
                else if (child.NodeType == XmlNodeType.Comment)
                {
                    commentsToAdd.Add((XmlComment)child);
                }
                else if (child.NodeType == XmlNodeType.Element)
                {
                    // Match the child using IsMatch(); if it is an element
                    //  with a matching attribute set, merge the two; otherwise
                    //  create a new node in dest.
                    XmlNodeList nodes = SelectMatchingNodes(dest, child);
                    
                    bool merged = false;
                    XmlNode removeChild = null;
                    foreach (XmlNode node in nodes)
                    {
                        if (IsMatch(child, node, childHelper.IgnoreAttributeNames))
                        {
                            // A matching destination element whose source carries
                            // ElementAction.RemoveParent stops the whole loop, and the caller then
                            // deletes the destination node this call was working on, not the
                            // matched child.
                            if (childHelper.ElementAction == ElementAction.RemoveParent)
                            {
                                return new MergeResult() {Success = true, RemoveParent = true};
                            }

                            MergeResult m = InnerMergeXml(childHelper, node);

                            // The child asked for its parent to be removed, so the matched
                            // destination node is remembered in removeChild and deleted after the
                            // loop; pending comments are dropped because their anchor is going
                            // away.
                            if (m.RemoveParent)
                            {
                                removeChild = node;
                                commentsToAdd.Clear();
                                break;
                            }

                            if (m.Success)
                            {
                                AddMissingCommentsBeforeElement(commentsToAdd, node, dest);

                                UpdateAttributeValues(childHelper, node);

                                merged = true;
                                lastSibling = node;
                                break;
                            }
                        }
                    }
                    if (removeChild != null)
                    {
                        if (removeChild.ParentNode == null)
                        {
                            throw new ApplicationException("removeChild.ParentNode is null");
                        }
                        removeChild.ParentNode.RemoveChild(removeChild);
                    }
                    else if (!merged)
                    {
                        // With _uniqueElementInParent, any element of the same name already in
                        // dest fails the merge here, even though none matched on attributes;
                        // MergeXml(string, string) turns that false into an ApplicationException.
                        if (childHelper.IsUniqueElementInParent && SelectMatchingNodes(dest, child).Count > 0)
                        {
                            return new MergeResult() { Success = false, RemoveParent = false};
                        }

                        // A source child that contains a RemoveParent child is not cloned when
                        // missing, so that a removal rule is never written into the destination as
                        // ordinary content.
                        if (childHelper.ElementAction == ElementAction.CloneIfMissing
                            && !childHelper.ContainsChildWithAction(ElementAction.RemoveParent))
                        {
                            // System attributes are left out of the clone so that control
                            // attributes such as _elementAction or _if never appear in the merged
                            // output.
                            lastSibling = CloneNode(dest, child, lastSibling, true, MergeNodeHelper.SystemAttributeNames, childHelper.ElementInsertPosition);
                            AddMissingCommentsBeforeElement(commentsToAdd, lastSibling, dest);
                        }
                    }
                }
            }

            // Comments left after the last source child go after the last placed node, or at the
            // end of dest when none was placed.
            AddMissingCommentsAfterElement(commentsToAdd, lastSibling, dest);

            return new MergeResult() { Success = true, RemoveParent = false };
        }

        private class MergeNodeHelper
        {

            #region Private members

            private readonly XmlNode _node;
            private readonly IList<string> _doNotOverwriteAttributes;
            private ElementInsertPosition _elementInsertPosition;
            private ElementAction _elementAction;
            private bool? _unless;
            private bool _unlessParsed;
            private bool? _if;
            private bool _ifParsed;
            private readonly string[] _falseSwitchValues = new[] { "false", "0", "no" };
            private IList<string> _ignoreAttributeNames;

            #endregion

            #region Properties and Fields

            private readonly List<string> _valueAttributes = new List<string>();

            private const string XmlAttributeValueAttributes = "_valueAttributes";
            private const string XmlAttributeElementInsertPosition = "_elementInsertPosition";
            private const string XmlAttributeDoNotOverwriteAttributes = "_doNotOverwriteAttributes";
            private const string XmlAttributeDoNotOverwriteAttribute = "_doNotOverwriteAttribute";
            private const string XmlAttributeUniqueElementInParentAttribute = "_uniqueElementInParent";
            private const string XmlAttributeElementAction = "_elementAction";
            private const string XmlAttributeAppendToAttribute = "_appendToAttribute";
            private const string XmlAttributeAppendToAttributeDelimiter = "_appendToAttributeDelimiter";
            private const string XmlAttributeIf = "_if";
            private const string XmlAttributeUnless = "_unless";
            private const string XmlAttributeRemoveAttributes = "_removeAttributes";

            private readonly string[] _appendAttributes;
            public readonly string AppendAttributeDelimiter = " ";
            public static readonly string[] SystemAttributeNames = new[] { XmlAttributeDoNotOverwriteAttributes, XmlAttributeDoNotOverwriteAttribute, XmlAttributeElementInsertPosition, XmlAttributeValueAttributes, XmlAttributeUniqueElementInParentAttribute, XmlAttributeElementAction, XmlAttributeAppendToAttribute, XmlAttributeAppendToAttributeDelimiter, XmlAttributeIf, XmlAttributeUnless, XmlAttributeRemoveAttributes };

            public XmlNode Node { get { return _node; } }

            public IEnumerable<string> ValueAttributes { get { return _valueAttributes; } }

            private IList<string> _removeAttributes = new List<string>();

            #endregion

            #region Properties

            public ElementInsertPosition ElementInsertPosition
            {
                get
                {
                    // None stands for "not read yet", so the attribute is parsed on first use,
                    // with Last as the default.
                    if (_elementInsertPosition == ElementInsertPosition.None)
                    {
                        _elementInsertPosition = (ElementInsertPosition)EnumUtil.ParseValidEnum(
                            typeof(ElementInsertPosition), GetAttributeValue(_node, XmlAttributeElementInsertPosition),
                            ElementInsertPosition.Last);
                    }
                    return _elementInsertPosition;
                }
            }

            public ElementAction ElementAction
            {
                get
                {
                    // Likewise, the action is read lazily and defaults to CloneIfMissing when the
                    // attribute is absent or invalid.
                    if (_elementAction == ElementAction.None)
                    {
                        _elementAction =
                            (ElementAction)EnumUtil.ParseValidEnum(typeof(ElementAction), GetAttributeValue(_node, XmlAttributeElementAction),
                                ElementAction.CloneIfMissing);
                    }
                    return _elementAction;
                }
            }

            private bool? Unless
            {
                get
                {
                    if (!_unlessParsed)
                    {
                        var s = GetAttributeValue(_node, XmlAttributeUnless, null);
                        if (s != null)
                        {
                            _unless = ParseSwitch(s);
                        }
                        _unlessParsed = true;
                    }
                    return _unless;
                }
            }

            private bool? If
            {
                get
                {
                    if (!_ifParsed)
                    {
                        var s = GetAttributeValue(_node, XmlAttributeIf, null);
                        if (s != null)
                        {
                            _if = ParseSwitch(s);
                        }
                        _ifParsed = true;
                    }
                    return _if;
                }
            }

            #endregion


            #region Public methods (properties)

            /// <summary>
            /// True if the merge should be performed for this node
            /// </summary>
            public bool DoMerge
            {
                get
                {
                    // _if turns merging off only when it reads as false, and _unless only when it
                    // reads as true; when both are missing the node is merged.
                    if (If.HasValue && !If.Value) //explicitly set to false
                        return false;

                    if (Unless.HasValue && Unless.Value) //explicitly set to true
                            return false;

                    return true;
                }
            }

            /// <summary>
            /// A collection of property names that should not be added 
            /// or overwritten.
            /// </summary>
            public IList<string> IgnoreAttributeNames
            {
                get
                {
                    if (_ignoreAttributeNames == null)
                    {
                        List<string> ignoreAttributeNames = new List<string>();
                        if (_valueAttributes != null)
                            ignoreAttributeNames.AddRange(_valueAttributes);
                        ignoreAttributeNames.AddRange(SystemAttributeNames);
                        _ignoreAttributeNames = ignoreAttributeNames;
                    }
                    return _ignoreAttributeNames;
                }
            }

            public bool ShouldUpdateValues
            {
                get
                {
                    return _valueAttributes.Any();
                }
            }

            public bool IsUniqueElementInParent
            {
                get
                {
                    return GetAttibute(_node, XmlAttributeUniqueElementInParentAttribute) != null;
                }
            }

            public IEnumerable<string> RemoveAttributes
            {
                get
                {
                    return _removeAttributes;
                }
            }

            #endregion

            #region Con(de)structors

            public MergeNodeHelper(XmlNode node)
            {
                _node = node;
                // Nodes without attributes, such as text or comments, keep an empty value list and
                // the default actions.
                if (node.Attributes == null)
                {
                    return;
                }

                string vAtts = GetAttributeValue(_node, XmlAttributeValueAttributes, null);
                if (vAtts != null)
                {
                    _valueAttributes.AddRange(ParseCsvString(vAtts));
                }

                // The plural attribute wins when both spellings are present.
                string doNotOverwriteAtts = GetAttributeValue(_node, XmlAttributeDoNotOverwriteAttributes, null) ??
                                            GetAttributeValue(_node, XmlAttributeDoNotOverwriteAttribute, null);

                if (doNotOverwriteAtts != null)
                {
                    _doNotOverwriteAttributes = ParseCsvString(doNotOverwriteAtts);
                    // Protected, removed and appended names are all added to the value list, so
                    // they take part in UpdateAttributeValues and are left out of matching through
                    // IgnoreAttributeNames.
                    _valueAttributes.AddRange(_doNotOverwriteAttributes);
                }

                var removeAttributes = GetAttributeValue(_node, XmlAttributeRemoveAttributes, null);
                if (removeAttributes != null)
                {
                    _removeAttributes = ParseCsvString(removeAttributes);
                    _valueAttributes.AddRange(_removeAttributes);
                }

                string appendAtts = GetAttributeValue(_node, XmlAttributeAppendToAttribute, null);
                if (appendAtts != null)
                {
                    _appendAttributes = ParseCsvString(appendAtts);
                    _valueAttributes.AddRange(_appendAttributes);
                    // The delimiter is read only when _appendToAttribute is present and defaults
                    // to a single space.
                    AppendAttributeDelimiter = GetAttributeValue(_node, XmlAttributeAppendToAttributeDelimiter, null) ?? " ";
                }
            }

            #endregion

            #region Private methods

            private static string[] ParseCsvString(string csv)
            {
                if (string.IsNullOrEmpty(csv))
                    return new string[0];

                // Every space is removed, not only those around commas, so "a b, c" becomes "ab"
                // and "c".
                csv = csv.Replace(" ", "");
                return csv.Split(',');
            }

            #endregion

            #region Public methods

            public bool ShouldOverwriteAttribute(string attributeName)
            {
                if (_doNotOverwriteAttributes != null)
                {
                    foreach (string doNotOverWriteName in _doNotOverwriteAttributes)
                    {
                        if (attributeName == doNotOverWriteName)
                            return false;
                    }
                }
                return true;
            }

            public bool ShouldAppendAttribute(string attributeName)
            {
                if (_appendAttributes != null)
                {
                    foreach (string appendName in _appendAttributes)
                    {
                        if (attributeName == appendName)
                            return true;
                    }
                }
                return false;
            }

            public bool ContainsChildWithAction(ElementAction action)
            {
                if (!_node.HasChildNodes)
                {
                    return false;
                }

                foreach (XmlNode candidate in _node.ChildNodes)
                {
                    if (candidate.NodeType != XmlNodeType.Element)
                        continue;

                    // Only direct element children are checked, not deeper descendants.
                    var candidateHelper = new MergeNodeHelper(candidate);

                    if (candidateHelper.ElementAction == action)
                        return true;
                }
                return false;
            }

            #endregion

            #region Private methods

            private bool ParseSwitch(string value)
            {
                // Any value that is not empty and is not "false", "0" or "no" (any case) counts as
                // true, so "off" counts as true.
                if (string.IsNullOrEmpty(value)) return false;

                return !_falseSwitchValues.Any(v => string.Equals(value, v, StringComparison.InvariantCultureIgnoreCase));
            }

            #endregion
        }

        private static void UpdateAttributeValues(MergeNodeHelper srcHelper, XmlNode dest)
        {
            // Only attributes named in _valueAttributes, _doNotOverwriteAttributes,
            // _removeAttributes or _appendToAttribute are ever changed on a matched element; other
            // source attributes only steer the matching.
            if (!srcHelper.ShouldUpdateValues)
                return;

            // Removals run first, and every removed name is also a value attribute, so the loop
            // below may set it again when the source holds that attribute too.
            foreach (string removeAttrName in srcHelper.RemoveAttributes)
            {
                if (AttributeExists(dest, removeAttrName))
                {
                    RemoveAttribute(dest, removeAttrName);
                }
            }

            foreach (string attrName in srcHelper.ValueAttributes)
			{
			    // ParseCsvString can yield empty entries, for example from "a,,b" or a trailing
			    // comma, and those are skipped here.
			    if (attrName.Length == 0)
                    continue;

			    var atExists = AttributeExists(dest, attrName);

				// Appending only applies when dest already has the attribute; otherwise the
				// overwrite branch below copies the source value as it is.
				if (srcHelper.ShouldAppendAttribute(attrName) && atExists)
				{
				    var existing = GetAttributeValue(dest, attrName);
				    var newValue = GetAttributeValue(srcHelper.Node, attrName);

					if (string.IsNullOrEmpty(existing))
					{
						existing = newValue;
					}
					else if (newValue.Length == 0 || (srcHelper.AppendAttributeDelimiter + existing + srcHelper.AppendAttributeDelimiter).ToLower()
						.Contains((srcHelper.AppendAttributeDelimiter + newValue + srcHelper.AppendAttributeDelimiter).ToLower()))
					{
						// The value is already one of the delimited tokens, or empty, so do nothing, go to next attribute name
						continue;
					}
					else if(existing.EndsWith(srcHelper.AppendAttributeDelimiter))
					{
						// If the old value ends with the delimiter, simply append the new value
						existing += newValue;
					}
					else
					{
						existing += srcHelper.AppendAttributeDelimiter + newValue;
					}

					SetAttribute(dest, attrName, existing);
				}
				else if (srcHelper.ShouldOverwriteAttribute(attrName) || !atExists)
				{
				    var newValueAtt = AttributeExists(srcHelper.Node, attrName);
				    // A value attribute that is absent in the source removes the attribute from
				    // dest, so listing a name without giving it a value clears it.
				    if (!newValueAtt)
				    {
				        if (atExists)
				        {
				            RemoveAttribute(dest, attrName);
				        }
				    }
				    else
				    {
				        var newValue = GetAttributeValue(srcHelper.Node, attrName);
				        SetAttribute(dest, attrName, newValue);
				    }
				}
			}
		}

        private static void AddMissingCommentsBeforeElement(List<XmlComment> commentsToAdd, XmlNode node, XmlNode parent)
        {
            if (commentsToAdd.Count == 0) { return; }

            // Walking backwards from the anchor, each pending comment that matches the comment
            // just before it is reused, so a repeated merge does not stack up copies.
            XmlNode before = node;
            XmlNode previous;

            // Get last child if node is null, otherwise use previous sibling
            if (node == null)
                previous = parent.LastChild as XmlComment;
            else
                previous = node.PreviousSibling;

            for (int i = commentsToAdd.Count - 1; i >= 0; i--)
            {
                XmlComment newComment = commentsToAdd[i];
                XmlComment oldComment = previous as XmlComment;

                if (oldComment != null && oldComment.Value == newComment.Value)
                {
                    before = oldComment;
                    previous = oldComment.PreviousSibling;
                }
                else
                {
                    XmlComment newNode = parent.OwnerDocument.CreateComment(newComment.Value);
                    if (before != null)
                        parent.InsertBefore(newNode, before);
                    else
                        parent.AppendChild(newNode);

                    before = newNode;
                }
            }

            commentsToAdd.Clear();
        }

        private static void AddMissingCommentsAfterElement(List<XmlComment> commentsToAdd, XmlNode node, XmlNode parent)
        {
            if (commentsToAdd.Count == 0) { return; }

            // Without an anchor, existing trailing comments in parent are matched backwards first;
            // that call empties the list, so the loop below does nothing more.
            if (node == null && parent.LastChild is XmlComment)
            {
                // We don't have a last element, so we'll recurse and 
                // add all the comments before the last entry in parent.
                AddMissingCommentsBeforeElement(commentsToAdd, null, parent);
            }

            XmlNode after = node;
            XmlNode next = null;

            if (node != null) next = node.NextSibling;

            foreach (XmlComment newComment in commentsToAdd)
            {
                XmlComment oldComment = next as XmlComment;

                // Pending comments are matched forwards against the siblings after the anchor, and
                // only the missing ones are inserted, in source order.
                if (oldComment != null && oldComment.Value == newComment.Value)
                {
                    after = oldComment;
                    next = oldComment.NextSibling;
                }
                else
                {
                    XmlComment newNode = parent.OwnerDocument.CreateComment(newComment.Value);
                    if (after != null)
                        after.ParentNode.InsertAfter(newNode, after);
                    else
                        parent.AppendChild(newNode);

                    after = newNode;
                }
            }

            commentsToAdd.Clear();
        }

        /// <summary>
        /// Copies attributes to an element.
        /// </summary>
        /// <param name="element">The element to add to</param>
        /// <param name="attributes">A collection of attributes to add to the element</param>
        public static void AddXmlAttributes(XmlNode element, XmlAttributeCollection attributes)
        {
            AddXmlAttributes(element, attributes, true);
        }

        /// <summary>
        /// Copies attributes to an element.
        /// </summary>
        /// <param name="element">The element to add to</param>
        /// <param name="attributes">A collection of attributes to add to the element</param>
        /// <param name="overwrite">Whether to overwrite existing attributes</param>
        public static void AddXmlAttributes(XmlNode element, XmlAttributeCollection attributes, bool overwrite)
        {
            AddXmlAttributes(element, attributes, overwrite, null);
          
        }

        /// <summary>
        /// Adds attributes from an attribute collection onto an existing element, optionally ignoring some attribute names.
        /// </summary>
        /// <param name="element">The element to add to</param>
        /// <param name="attributes">A collection of attributes to add to the element</param>
        /// <param name="overwrite">Whether to overwrite existing attributes</param>
        /// <param name="ignoreAttributeNames">The names of attributes to ignore</param>
        public static void AddXmlAttributes(XmlNode element, XmlAttributeCollection attributes, bool overwrite, string[] ignoreAttributeNames)
        {
            foreach (XmlAttribute attribute in attributes)
            {
                bool ignore = false;

                for (int i = 0; ignoreAttributeNames != null && i < ignoreAttributeNames.Length; i++)
                {
                    if (attribute.Name == ignoreAttributeNames[i])
                    {
                        ignore = true;
                        break;
                    }
                }

                // With overwrite false, an attribute already on the element is left as it is.
                if (!ignore && (overwrite || !AttributeExists(element, attribute.Name)))
                {
                    SetAttribute(element, attribute.Name, attribute.Value);
                }
            }
        }

        /// <summary>
        /// Converts a bool to an string
        /// </summary>
        /// <param name="val">The value to convert</param>
        /// <returns>"true" or "false"</returns>
        public static string BooleanToString(bool val)
        {
            return val ? True : False;
        }

        #endregion
    }

    /// <summary>
    /// RemoveParent asks the caller to delete the destination element the call was working on;
    /// Success false means a unique-element rule blocked the merge.
    /// </summary>
    public class MergeResult
    {
        public bool Success { get; set; }
        public bool RemoveParent { get; set; }
    }
}
