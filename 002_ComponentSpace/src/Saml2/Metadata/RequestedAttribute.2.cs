/*
 * Adds an isRequired flag to the inherited attribute type so it can appear as a RequestedAttribute
 * in metadata. The XML constructor lets the base type read the shared content, validates the
 * element, then reads the flag. ToXml writes the flag and delegates the rest to the base type.
 */
using System.Xml;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Metadata
{
    /// <summary>
    /// Represents a requested attribute.
    /// </summary>
    public class RequestedAttribute : AttributeType
    {
        /// <summary>
        /// Determines whether the XML element is a valid requested attribute.
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        /// <returns>Flag indicating if element is a valid requested attribute.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("RequestedAttribute") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// The flag indicating if the attribute is required.
        /// </summary>
        private bool isRequired;

        /// <summary>
        /// Initializes a new instance of the RequestedAttribute class.
        /// </summary>
        public RequestedAttribute()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RequestedAttribute class.
        /// </summary>
        /// <param name="xmlElement">XmlElement.</param>
        public RequestedAttribute(XmlElement xmlElement)
            : base(xmlElement)
        {
            // A missing isRequired attribute leaves the field at its default of false. When the
            // attribute is present, surrounding whitespace is trimmed before SAML.ToBoolean
            // converts it.
            if (!IsValid(xmlElement))
                throw new SAMLSerializationException("The XML is not a requested attribute.");

            // Extract the attribute.
            if (xmlElement.HasAttribute("isRequired"))
                isRequired = ComponentSpace.SAML2.SAML.ToBoolean(xmlElement.GetAttribute("isRequired").Trim());
        }

        /// <summary>
        /// Gets or sets a flag indicating if the attribute is required.
        /// </summary>
        /// <value><c>true</c> if required; otherwise, <c>false</c>.</value>
        public bool IsRequired
        {
            get => isRequired;
            set => isRequired = value;
        }

        /// <summary>
        /// Builds an XML representation of the object.
        /// </summary>
        /// <param name="xmlDocument">The containing XmlDocument.</param>
        /// <returns>XML representation of the object.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("md",
                "RequestedAttribute", "urn:oasis:names:tc:SAML:2.0:metadata");

            // The flag is always written explicitly, so an element read without isRequired comes
            // back with isRequired set to false after a round trip.
            xmlElement.SetAttribute("isRequired", isRequired ? "true" : "false");

            // This resolves to the inherited overload that takes an XmlElement, which adds the
            // base attribute content to the element created here.
            ToXml(xmlElement);

            return xmlElement;
        }
    }
}
