/*
 * Converts SAML attribute values that are raw XML into the children of an AttributeValue element,
 * and reads them back. Serialize accepts a single XmlNode or an XmlNodeList and deep-imports each
 * node into the parent's document, throwing for any other type. Deserialize returns null, a single
 * element, or the parent's child node list, depending on the children it finds.
 */
using System;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
    /// <summary>
    /// Attribute value serializer for attribute values which are XML node(s).
    /// </summary>
    public class XmlAttributeValueSerializer : IAttributeValueSerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlAttributeValueSerializer"/> class.
        /// </summary>
        public XmlAttributeValueSerializer()
        {
        }

        /// <summary>
        /// Serializes the attribute value.
        /// </summary>
        /// <param name="parentElement">The parent element.</param>
        /// <param name="attributeValue">The attribute value.</param>
        public void Serialize(XmlElement parentElement, object attributeValue)
        {
            // The XmlNode check comes first, so a single node is appended once rather than being
            // treated as a list. ImportNode copies the node into the parent's document, and the
            // caller's original is left where it was.
            if (attributeValue is XmlNode)
            {
                // Add the xml node.
                parentElement.AppendChild(parentElement.OwnerDocument.ImportNode((XmlNode)attributeValue, true));
            }
            else if (attributeValue is XmlNodeList)
            {
                // Clone and add each xml node.
                foreach (XmlNode xmlNode in (XmlNodeList)attributeValue)
                {
                    // Each node is copied, not moved, so the source list is not changed while it
                    // is being enumerated.
                    parentElement.AppendChild(parentElement.OwnerDocument.ImportNode(xmlNode, true));
                }
            }
            else
            {
                throw new SAMLSerializationException(String.Format("The attribute value type {0} cannot be serialized.", attributeValue.GetType().FullName));
            }
        }

        /// <summary>
        /// Deserializes the attribute value.
        /// </summary>
        /// <param name="parentElement">The parent element.</param>
        /// <returns>
        /// The deserialized attribute value.
        /// </returns>
        public object Deserialize(XmlElement parentElement)
        {
            // Decides the return shape. No children gives null. Exactly one child that is an
            // element gives that element. Anything else gives the live ChildNodes list, which
            // includes text and whitespace nodes. A lone text child such as "abc" therefore comes
            // back as a one-item list, not a string, and "<a/>" surrounded by preserved whitespace
            // comes back as three nodes.
            if (parentElement.ChildNodes.Count == 0)
                return null;
            else if (parentElement.ChildNodes.Count == 1 && parentElement.ChildNodes[0] is XmlElement)
                return parentElement.ChildNodes[0] as XmlElement;
            else
                return parentElement.ChildNodes; // Return the child nodes. Possibility of containing whitespace.
        }
    }
}
