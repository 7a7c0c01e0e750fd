namespace ComponentSpace.Saml2.Protocols
{
    using System.Xml;
    using ComponentSpace.Saml2.Exceptions;
    using ComponentSpace.Saml2.Utility;

    /// <summary>
    /// Represents a SAML artifact.
    /// </summary>
    public class Artifact
    {
        /// <summary>
        /// Determines if a specified XML element has a name and namespace that identifies it as a SAML artifact element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns><c>true</c> if the XML element has a name and namespace that identifies it as a SAML artifact element, otherwise <c>false</c>.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("Artifact", "urn:oasis:names:tc:SAML:2.0:protocol");
        }

        /// <summary>
        /// Gets or sets the artifact value.
        /// </summary>
        public string ArtifactValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Artifact"/> class.
        /// </summary>
        public Artifact()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Artifact"/> class.
        /// </summary>
        /// <param name="artifactValue">The artifact.</param>
        public Artifact(string artifactValue)
        {
            this.ArtifactValue = artifactValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Artifact"/> class.
        /// </summary>
        /// <param name="xmlElement">The element to initialize the artifact.</param>
        public Artifact(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlSerializationException("The XML is not an Artifact.");
            }

            ArtifactValue = xmlElement.GetValue();
        }

        /// <summary>
        /// Converts this artifact to an XML element.
        /// </summary>
        /// <param name="xmlDocument">The XML document.</param>
        /// <returns>The artifact XML element.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "Artifact", "urn:oasis:names:tc:SAML:2.0:protocol");
            xmlElement.SetValue(ArtifactValue);

            return xmlElement;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            return ArtifactValue;
        }
    }
}
