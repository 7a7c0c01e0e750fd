namespace ComponentSpace.Saml2.Protocols
{
    using System.Collections.Generic;
    using System.Xml;
    using ComponentSpace.Saml2.Assertions;
    using ComponentSpace.Saml2.Exceptions;
    using ComponentSpace.Saml2.Utility;

    /// <summary>
    /// Represents a SAML attribute query.
    /// </summary>
    public class AttributeQuery : SubjectQueryAbstractType
    {
        /// <summary>
        /// Determines if a specified XML element has a name and namespace that identifies it as a SAML attribute query element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns><c>true</c> if the XML element has a name and namespace that identifies it as a SAML attribute query element, otherwise <c>false</c>.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("AttributeQuery", "urn:oasis:names:tc:SAML:2.0:protocol");
        }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        public IList<SamlAttribute> Attributes { get; set; } = new List<SamlAttribute>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeQuery"/> class.
        /// </summary>
        public AttributeQuery()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeQuery"/> class.
        /// </summary>
        /// <param name="xmlElement">The element to initialize the attribute query.</param>
        public AttributeQuery(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlSerializationException("The XML is not an attribute query.");
            }

            foreach (XmlElement childElement in xmlElement.GetChildElements())
            {
                if (SamlAttribute.IsValid(childElement))
                {
                    Attributes.Add(new SamlAttribute(childElement));
                }
            }
        }

        /// <summary>
        /// Converts this attribute query to an XML element.
        /// </summary>
        /// <param name="xmlDocument">The XML document.</param>
        /// <returns>The attribute query XML element.</returns>
        public override XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "AttributeQuery", "urn:oasis:names:tc:SAML:2.0:protocol");

            // Add the subject query attributes to the XML element.
            base.ToXml(xmlElement);

            // Add the attribute elements.
            foreach (SamlAttribute attribute in Attributes)
            {
                xmlElement.AddChild(attribute.ToXml(xmlDocument));
            }

            return xmlElement;
        }
    }
}
