namespace ComponentSpace.Saml2.Protocols
{
    using System.Xml;
    using ComponentSpace.Saml2.Assertions;
    using ComponentSpace.Saml2.Exceptions;
    using ComponentSpace.Saml2.Utility;
    using ComponentSpace.Saml2.XmlSecurity;

    /// <summary>
    /// Represents a SAML artifact response.
    /// </summary>
    public class ArtifactResponse : StatusResponseType
    {
        /// <summary>
        /// Determines if a specified XML element has a name and namespace that identifies it as a SAML artifact response element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns><c>true</c> if the XML element has a name and namespace that identifies it as a SAML artifact response element, otherwise <c>false</c>.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("ArtifactResponse", "urn:oasis:names:tc:SAML:2.0:protocol");
        }

        /// <summary>
        /// Gets or sets the SAML message extension.
        /// </summary>
        public XmlElement SamlMessage { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArtifactResponse"/> class.
        /// </summary>
        public ArtifactResponse()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArtifactResponse"/> class.
        /// </summary>
        /// <param name="xmlElement">The element to initialize the artifact response.</param>
        public ArtifactResponse(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlSerializationException("The XML is not an ArtifactResponse.");
            }

            foreach (XmlElement childElement in xmlElement.GetChildElements())
            {
                if (Issuer.IsValid(childElement) ||
                    Extensions.IsValid(childElement) ||
                    Status.IsValid(childElement) ||
                    childElement.IsElement("Signature", "http://www.w3.org/2000/09/xmldsig#"))
                {
                    // Child element isn't a message extension.
                }
                else
                {
                    // Must be the message extension.
                    SamlMessage = childElement;
                }
            }
        }

        /// <summary>
        /// Converts this artifact response to an XML element.
        /// </summary>
        /// <param name="xmlDocument">The XML document.</param>
        /// <returns>The artifact response XML element.</returns>
        public override XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "ArtifactResponse", "urn:oasis:names:tc:SAML:2.0:protocol");

            // Add the status response attributes to the XML element.
            base.ToXml(xmlElement);

            // Add the message extension.
            if (SamlMessage != null)
            {
                xmlElement.AddChild(xmlDocument.ImportNode(SamlMessage, true));
            }

            return xmlElement;
        }
    }
}
