using System.Xml;
using System.Collections.Generic;
using System.Collections;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The AttributeStatement class models the SAML AttributeStatement element.
    /// </summary>
	public class AttributeStatement : SubjectStatement
	{
        /// <summary>
        /// Determine if the XML element contains a valid SAML attribute statement.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML attribute statement.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AttributeStatement") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }
        
        private IList<Attribute> attributes = new List<Attribute>();

        /// <summary>
        /// Initialize a new instance of the AttributeStatement class.
        /// </summary>
        public AttributeStatement()
        {
        }

        /// <summary>
        /// Initialize a new instance of the AttributeStatement class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing an attribute statement.</param>
        public AttributeStatement(XmlElement xmlElement) : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not an attribute statement."); 
            }

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    XmlElement childXmlElement = (XmlElement)childNode;

                    if (Attribute.IsValid(childXmlElement))
                    {
                        attributes.Add(new Attribute(childXmlElement));
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the attributes.
        /// </summary>
        public IList<Attribute> Attributes
        {
            get {return attributes;}
            set {attributes = value;}
        }

        /// <summary>
        /// Create an XML SAML attribute statement element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing a SAML attribute statement.</returns>
        public override XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "AttributeStatement", SAML.NamespaceURI);

            XmlElement subjectXmlElement = base.ToXml(xmlDocument);

            if (subjectXmlElement != null)
            {
                xmlElement.AppendChild(subjectXmlElement);
            }

            foreach (Attribute attribute in attributes)
            {
                xmlElement.AppendChild(attribute.ToXml(xmlDocument));
            }

            return xmlElement;
        }
    }
}
