using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The Attribute class models the SAML Attribute element.
    /// </summary>
	public class Attribute
	{
        private const string attributeValueSerializerKeySeparator = "#";

        /// <summary>
        /// Determine if the XML element contains a valid SAML attribute.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML attribute.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Attribute") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }

        private static string CreateAttributeValueSerializerKey(string attributeName, string attributeNamespace)
        {
            return attributeName + attributeValueSerializerKeySeparator + attributeNamespace;
        }

        /// <summary>
        /// Register an attribute value serializer.
        /// </summary>
        /// <remarks>
        /// The serializer is used to serialize attribute values to and deserialize attribute
        /// values from XML.
        /// 
        /// Partial match on the attribute name and namespace are permitted. For example,
        /// specifying a null namespace will match all attributes with the specified name.
        /// </remarks>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="attributeNamespace">The attribute namespace.</param>
        /// <param name="attributeValueSerializer">The attribute value serializer.</param>
        public static void RegisterAttributeValueSerializer(string attributeName, string attributeNamespace, IAttributeValueSerializer attributeValueSerializer)
        {
            string key = CreateAttributeValueSerializerKey(attributeName, attributeNamespace);

            attributeValueSerializers.Add(key, attributeValueSerializer);
        }

        /// <summary>
        /// Deregister an attribute value serializer. 
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="attributeNamespace">The attribute namespace.</param>
        public static void DeregisterAttributeValueSerializer(string attributeName, string attributeNamespace)
        {
            string key = CreateAttributeValueSerializerKey(attributeName, attributeNamespace);

            if (attributeValueSerializers.ContainsKey(key))
            {
                attributeValueSerializers.Remove(key);
            }
        }

        /// <summary>
        /// Is the attribute value serializer registered?
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="attributeNamespace">The attribute namespace.</param>
        /// <returns>true if an attribute value serializer is registered for the attribute name and namespace.</returns>
        public static bool IsAttributeValueSerializerRegistered(string attributeName, string attributeNamespace)
        {
            string key = CreateAttributeValueSerializerKey(attributeName, attributeNamespace);

            return attributeValueSerializers.ContainsKey(key);
        }

        /// <summary>
        /// Get the registered attribute value serializer.
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="attributeNamespace">The attribute namespace.</param>
        /// <returns>The attribute value serializer; the string serializer if none is registered.</returns>
        public static IAttributeValueSerializer GetAttributeValueSerializer(string attributeName, string attributeNamespace)
        {
            // Look for an exact match first.
            string key = CreateAttributeValueSerializerKey(attributeName, attributeNamespace);

            if (attributeValueSerializers.ContainsKey(key))
            {
                return attributeValueSerializers[key];
            }

            // Look for a match on attribute name only.
            key = CreateAttributeValueSerializerKey(attributeName, null);

            if (attributeValueSerializers.ContainsKey(key))
            {
                return attributeValueSerializers[key];
            }

            // Look for a match on attribute namespace only.
            key = CreateAttributeValueSerializerKey(null, attributeNamespace);

            if (attributeValueSerializers.ContainsKey(key))
            {
                return attributeValueSerializers[key];
            }

            // Look for a match on any name or namespace.
            key = CreateAttributeValueSerializerKey(null, null);

            if (attributeValueSerializers.ContainsKey(key))
            {
                return attributeValueSerializers[key];
            }

            // Default to the string serializer.
            return new StringAttributeValueSerializer();
        }

        private static IDictionary<string, IAttributeValueSerializer> attributeValueSerializers = new Dictionary<string, IAttributeValueSerializer>();
		private string attributeName;
		private string attributeNamespace;
        private IList<AttributeValue> attributeValues = new List<AttributeValue>();

        /// <summary>
        /// Initialize a new instance of the Attribute class.
        /// </summary>
		public Attribute()
		{
		}

        /// <summary>
        /// Initialize a new instance of the Attribute class.
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="attributeNamespace">The attribute namespace.</param>
		public Attribute(string attributeName, string attributeNamespace)
		{
			this.attributeName = attributeName;
			this.attributeNamespace = attributeNamespace;
		}

        /// <summary>
        /// Initialize a new instance of the Attribute class.
        /// </summary>
        /// <remarks>
        /// This constructor is provided as a convenience to simply serializing an attribute's
        /// string value when only one value is required.
        /// </remarks>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="attributeNamespace">The attribute namespace.</param>
        /// <param name="attributeValue">The value to serialize as a string.</param>
        public Attribute(string attributeName, string attributeNamespace, string attributeValue)
        {
            this.attributeName = attributeName;
            this.attributeNamespace = attributeNamespace;
            attributeValues.Add(new AttributeValue(attributeValue));
        }

        /// <summary>
        /// Initialize a new instance of the Attribute class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing an attribute.</param>
        public Attribute(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not an attribute."); 
            }

            if (xmlElement.HasAttribute("AttributeName"))
            {
                attributeName = xmlElement.GetAttribute("AttributeName").Trim();
            }

            if (xmlElement.HasAttribute("AttributeNamespace"))
            {
                attributeNamespace = xmlElement.GetAttribute("AttributeNamespace").Trim();
            }

            IAttributeValueSerializer attributeValueSerializer = GetAttributeValueSerializer(attributeName, attributeNamespace);

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    XmlElement childXmlElement = (XmlElement)childNode;

                    if (AttributeValue.IsValid(childXmlElement))
                    {
                        attributeValues.Add(new AttributeValue(childXmlElement, attributeValueSerializer));
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the attribute name.
        /// </summary>
        public string Name
        {
            get {return attributeName;}
            set {attributeName = value;}
        }

        /// <summary>
		/// Get or set the attribute namespace.
        /// </summary>
		public string Namespace
        {
            get {return attributeNamespace;}
            set {attributeNamespace = value;}
        }

        /// <summary>
        /// Get or set the attribute values.
        /// </summary>
		public IList<AttributeValue> Values
        {
            get {return attributeValues;}
            set {attributeValues = value;}
        }

        /// <summary>
        /// Create an XML SAML attribute element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing a SAML attribute.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "Attribute", SAML.NamespaceURI);

            xmlElement.SetAttribute("AttributeName", attributeName);
            xmlElement.SetAttribute("AttributeNamespace", attributeNamespace);

            IAttributeValueSerializer attributeValueSerializer = GetAttributeValueSerializer(attributeName, attributeNamespace);

            foreach (AttributeValue attributeValue in attributeValues)
            {
                xmlElement.AppendChild(attributeValue.ToXml(xmlDocument, attributeValueSerializer));
            }

            return xmlElement;
        }
    }
}
