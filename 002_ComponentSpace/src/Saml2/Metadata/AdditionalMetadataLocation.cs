namespace ComponentSpace.Saml2.Metadata
{
    using ComponentSpace.Saml2.Exceptions;
    using System;
    using System.Linq;
    using System.Xml;
    using ComponentSpace.Saml2.Assertions;
    using ComponentSpace.Saml2.Utility;

    /// <summary>
    /// Represents an additional metadata location.
    /// </summary>
    public class AdditionalMetadataLocation
    {
        #region Public Methods

        /// <summary>
        /// Determines whether the XML element is an additional metadata location.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("AdditionalMetadataLocation", "urn:oasis:names:tc:SAML:2.0:metadata");
        }

        /// <summary>
        /// Initialize an instance of the class.
        /// </summary>
        public AdditionalMetadataLocation()
        {
        }

        /// <summary>
        /// Initialize an instance of the class from an XML element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        public AdditionalMetadataLocation(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not an additional metadata location.");

            XmlNamespace = xmlElement.GetStringAttribute("Namespace");
            Uri = xmlElement.GetValue();
        }

        /// <summary>
        /// Get the XML representation of the additional metadata location.
        /// </summary>
        /// <param name="xmlDocument">Parent XML document.</param>
        /// <returns>The XML element.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("md", "AdditionalMetadataLocation", "urn:oasis:names:tc:SAML:2.0:metadata");

            xmlElement.SetStringAttribute("Namespace", XmlNamespace);
            xmlElement.SetValue(Uri);

            return xmlElement;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the namespace.
        /// </summary>
        public string XmlNamespace { get; set; }

        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        public string Uri { get; set; }

        #endregion
    }
}
