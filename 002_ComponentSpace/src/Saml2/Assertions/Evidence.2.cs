using System.Collections;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
    /// <summary>
    /// A class for representing evidence used to get a SAML authority to make an assertion.
    /// </summary>
    public class Evidence
    {
        /// <summary>
        /// Is the XML element an evidence element?
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        /// <returns>A true or false indicating whether the XML element is an evidence element; otherwise, false.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Evidence") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        private IList evidence = new ArrayList();

        /// <summary>
        /// Initializes a new instance of the <see cref="Evidence"/> class.
        /// </summary>
        public Evidence()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Evidence"/> class.
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        public Evidence(
            XmlElement                  xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SAMLSerializationException("The XML is not an Evidence.");

            foreach (var childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement childElement)
                {
                    if (AssertionIDRef.IsValid(childElement))
                        evidence.Add(new AssertionIDRef(childElement));
                    else if (AssertionURIRef.IsValid(childElement))
                        evidence.Add(new AssertionURIRef(childElement));
                    else if (SAMLAssertion.IsValid(childElement))
                        evidence.Add(new SAMLAssertion(childElement));
                    else if (EncryptedAssertion.IsValid(childElement))
                        evidence.Add(new EncryptedAssertion(childElement));
                }
            }
        }

        /// <summary>
        /// Gets/sets the assertions or assertion references for cryptographically-verifiable evidence that the issuer used to determine the subject and other conditions of the assertion.
        /// </summary>
        public IList EvidenceList {
            get => evidence;
            set => evidence = value;
        }

        /// <summary>
        /// Serialize to XML.
        /// </summary>
        /// <param name="xmlDocument">XML document.</param>
        /// <returns>XML element.</returns>
        public XmlElement ToXml(
            XmlDocument                 xmlDocument)
        {
            var evidence = xmlDocument.CreateElement("saml", "Evidence", "urn:oasis:names:tc:SAML:2.0:assertion");

            foreach (var evidenceItem in this.evidence)
            {
                switch (evidenceItem)
                {
                    case AssertionIDRef assertionIDRef:
                        evidence.AppendChild(assertionIDRef.ToXml(xmlDocument));
                        break;

                    case AssertionURIRef assertionURIRef:
                        evidence.AppendChild(assertionURIRef.ToXml(xmlDocument));
                        break;

                    case SAMLAssertion samlAssertion:
                        evidence.AppendChild(samlAssertion.ToXml(xmlDocument));
                        break;

                    case EncryptedAssertion encryptedAssertion:
                        evidence.AppendChild(encryptedAssertion.ToXml(xmlDocument));
                        break;
                }
            }

            return evidence;
        }
    }
}
