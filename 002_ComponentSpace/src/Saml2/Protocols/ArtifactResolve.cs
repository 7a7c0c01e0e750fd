namespace ComponentSpace.Saml2.Protocols
{
    using System.Xml;
    using ComponentSpace.Saml2.Exceptions;
    using ComponentSpace.Saml2.Utility;

    /// <summary>
    /// Represents a SAML artifact resolve.
    /// </summary>
    public class ArtifactResolve : RequestAbstractType
    {
        /// <summary>
        /// Determines if a specified XML element has a name and namespace that identifies it as a SAML artifact resolve element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns><c>true</c> if the XML element has a name and namespace that identifies it as a SAML artifact resolve element, otherwise <c>false</c>.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("ArtifactResolve", "urn:oasis:names:tc:SAML:2.0:protocol");
        }

        /// <summary>
        /// Gets or sets the artifact.
        /// </summary>
        public Artifact Artifact { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArtifactResolve"/> class.
        /// </summary>
        public ArtifactResolve()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArtifactResolve"/> class.
        /// </summary>
        /// <param name="xmlElement">The element to initialize the artifact resolve.</param>
        public ArtifactResolve(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlSerializationException("The XML is not an ArtifactResolve.");
            }

            foreach (XmlElement childElement in xmlElement.GetChildElements())
            {
                if (Protocols.Artifact.IsValid(childElement))
                {
                    Artifact = new Artifact(childElement);
                }
            }
        }

        /// <summary>
        /// Converts this artifact resolve to an XML element.
        /// </summary>
        /// <param name="xmlDocument">The XML document.</param>
        /// <returns>The artifact resolve XML element.</returns>
        public override XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "ArtifactResolve", "urn:oasis:names:tc:SAML:2.0:protocol");

            // Add the request attributes to the XML element.
            base.ToXml(xmlElement);

            // Add the artifact.
            xmlElement.AddChild(Artifact?.ToXml(xmlDocument));

            return xmlElement;
        }
    }
}
