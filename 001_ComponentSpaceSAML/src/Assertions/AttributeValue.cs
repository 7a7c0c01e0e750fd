using System;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The AttributeValue class models the SAML AttributeValue element.
    /// </summary>
	public class AttributeValue
	{
        /// <summary>
        /// Determine if the XML element contains a valid SAML attribute value.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML attribute value.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AttributeValue") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }
        
        private object attributeValue;
		
        /// <summary>
        /// Initialize a new instance of the AttributeValue class.
        /// </summary>
		public AttributeValue()
		{
		}

        /// <summary>
        /// Initialize a new instance of the AttributeValue class.
        /// </summary>
        /// <param name="attributeValue">The attribute value.</param>
        public AttributeValue(object attributeValue)
        {
            this.attributeValue = attributeValue;
        }

        /// <summary>
        /// Initialize a new instance of the AttributeValue class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing an attribute value.</param>
        /// <param name="attributeValueSerializer">An attribute value serializer.</param>
        public AttributeValue(XmlElement xmlElement, IAttributeValueSerializer attributeValueSerializer)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not an attribute value."); 
            }

            try
            {
                this.attributeValue = attributeValueSerializer.Deserialize(xmlElement);
            }
            catch (Exception exception)
            {
                throw new SAMLSerializationException("Failed to deserialize attribute value.", exception);
            }
        }

        /// <summary>
		/// Get or set the attribute value.
        /// </summary>
		public object Value
		{
			get {return attributeValue;}
			set {attributeValue = value;}
		}

        /// <summary>
        /// Create an XML SAML attribute value element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <param name="attributeValueSerializer">An attribute value serializer.</param>
        /// <returns>An XML element containing a SAML attribute value.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument, IAttributeValueSerializer attributeValueSerializer)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "AttributeValue", SAML.NamespaceURI);

            try
            {
                attributeValueSerializer.Serialize(xmlElement, attributeValue);
            }
            catch (Exception exception)
            {
                throw new SAMLSerializationException("Failed to serialize attribute value.", exception);
            }

            return xmlElement;
        }

        /// <summary>
        /// Get the attribute value as a string.
        /// </summary>
        /// <returns>The attribute value as a string.</returns>
        public override string ToString()
        {
            return attributeValue == null ? string.Empty : attributeValue.ToString();           
        }
    }
}
