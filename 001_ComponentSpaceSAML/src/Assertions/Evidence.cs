using System;
using System.Collections;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The Evidence class models the SAML Evidence element.
    /// </summary>
    public class Evidence
    {
        /// <summary>
        /// Determine if the XML element contains valid SAML evidence.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains valid SAML evidence.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Evidence") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }

        private IList evidence = new ArrayList();

        /// <summary>
        /// Initialize a new instance of the Evidence class.
        /// </summary>
        public Evidence()
        {
        }

        /// <summary>
        /// Initialize a new instance of the Evidence class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing evidence.</param>
        public Evidence(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not evidence.");
            }

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    XmlElement childXmlElement = (XmlElement)childNode;

                    if (AssertionIDReference.IsValid(childXmlElement))
                    {
                        evidence.Add(new AssertionIDReference(childXmlElement));
                    }
                    else if (Assertion.IsValid(childXmlElement))
                    {
                        evidence.Add(new Assertion(childXmlElement));
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the evidence list.
        /// </summary>
        /// <remarks>
        /// The evidence list can contain AssertionIDReference instances and Assertion instances.
        /// </remarks>
        public IList EvidenceList
        {
            get {return evidence;}
            set {evidence = value;}
        }

        /// <summary>
        /// Create an XML SAML evidence element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing SAML evidence.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "Evidence", SAML.NamespaceURI);

            foreach (object o in evidence)
            {
                if (o is AssertionIDReference)
                {
                    xmlElement.AppendChild(((AssertionIDReference)o).ToXml(xmlDocument));
                }
                else if (o is Assertion)
                {
                    xmlElement.AppendChild(((Assertion)o).ToXml(xmlDocument));
                }
            }

            return xmlElement;
        }
    }
}
