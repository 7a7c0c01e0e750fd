using System;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The AttributeDesignator class models a SAML attribute designator element.
    /// </summary>
    public class AttributeDesignator
    {
        /// <summary>
        /// Determine if the XML element contains a valid SAML XML attribute designator.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML XML attribute designator.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AttributeDesignator") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }
		private string attributeName;
		private string attributeNamespace;

        /// <summary>
        /// Initialize a new instance of the AttributeDesignator class.
        /// </summary>
		public AttributeDesignator()
		{
		}

        /// <summary>
        /// Initialize a new instance of the AttributeDesignator class.
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="attributeNamespace">The attribute namespace.</param>
        public AttributeDesignator(string attributeName, string attributeNamespace)
        {
            this.attributeName = attributeName;
            this.attributeNamespace = attributeNamespace;
        }

        /// <summary>
        /// Initialize a new instance of the AttributeDesignator class.
        /// </summary>
        /// <param name="xmlElement">An XML element.</param>
        public AttributeDesignator(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not an attribute designator."); 
            }

            if (xmlElement.HasAttribute("AttributeName"))
            {
                attributeName = xmlElement.GetAttribute("AttributeName").Trim();
            }

            if (xmlElement.HasAttribute("AttributeNamespace"))
            {
                attributeNamespace = xmlElement.GetAttribute("AttributeNamespace").Trim();
            }
        }

        /// <summary>
        /// Get or set the attribute name.
        /// </summary>
        public string AttributeName
        {
            get {return attributeName;}
            set {attributeName = value;}
        }

        /// <summary>
        /// Get or set the attribute namespace.
        /// </summary>
        public string AttributeNamespace
        {
            get {return attributeNamespace;}
            set {attributeNamespace = value;}
        }

        /// <summary>
        /// Create an XML SAML attribute designator element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing a SAML attribute designator.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "AttributeDesignator", SAML.NamespaceURI);

            xmlElement.SetAttribute("AttributeName", attributeName);
            xmlElement.SetAttribute("AttributeNamespace", attributeNamespace);

            return xmlElement;
        }
    }
}
