namespace ComponentSpace.Saml2.Protocols
{
    using System.Collections.Generic;
    using System.Xml;
    using ComponentSpace.Saml2.Assertions;
    using ComponentSpace.Saml2.Exceptions;
    using ComponentSpace.Saml2.Utility;

    /// <summary>
    /// Represents a SAML assertion ID request.
    /// </summary>
    public class AssertionIDRequest : RequestAbstractType
    {
        /// <summary>
        /// Determines if a specified XML element has a name and namespace that identifies it as a SAML assertion ID request element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns><c>true</c> if the XML element has a name and namespace that identifies it as a SAML assertion ID request element, otherwise <c>false</c>.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("AssertionIDRequest", "urn:oasis:names:tc:SAML:2.0:protocol");
        }

        /// <summary>
        /// Gets the assertion ID references.
        /// </summary>
        public IList<AssertionIDRef> AssertionIDRefs { get; set; } = new List<AssertionIDRef>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AssertionIDRequest"/> class.
        /// </summary>
        public AssertionIDRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssertionIDRequest"/> class.
        /// </summary>
        /// <param name="xmlElement">The element to initialize the assertion ID request.</param>
        public AssertionIDRequest(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlSerializationException("The XML is not an assertion ID request.");
            }

            foreach (XmlElement childElement in xmlElement.GetChildElements())
            {
                if (AssertionIDRef.IsValid(childElement))
                {
                    AssertionIDRefs.Add(new AssertionIDRef(childElement));
                }
            }
        }

        /// <summary>
        /// Converts this assertion ID request to an XML element.
        /// </summary>
        /// <param name="xmlDocument">The XML document.</param>
        /// <returns>The assertion ID request XML element.</returns>
        public override XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement("samlp", "AssertionIDRequest", "urn:oasis:names:tc:SAML:2.0:protocol");

            // Add the request attributes to the XML element.
            base.ToXml(xmlElement);

            // Add the assertion ID references to the request XML element.
            foreach (AssertionIDRef assertionIDRef in AssertionIDRefs)
            {
                xmlElement.AddChild(assertionIDRef.ToXml(xmlDocument));
            }

            return xmlElement;
        }
    }
}
