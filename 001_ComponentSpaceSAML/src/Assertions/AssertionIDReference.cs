using System;
using System.Xml;

namespace ComponentSpace.SAML.Assertions 
{
    /// <summary>
    /// The AssertionIDReference class models the SAML AssertionIDReference element.
    /// </summary>
	public class AssertionIDReference
	{
        /// <summary>
        /// Determine if the XML element contains a valid SAML assertion ID reference.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML assertion ID reference.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AssertionIDReference") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }

        /// <summary>
        /// Initialize a new instance of the AssertionIDReference class.
        /// </summary>
        public AssertionIDReference()
        {
        }

        /// <summary>
        /// Initialize a new instance of the AssertionIDReference class.
        /// </summary>
        public AssertionIDReference(string reference)
        {
            this.reference = reference;
        }

        /// <summary>
        /// Initialize a new instance of the AssertionIDReference class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing an assertion ID reference.</param>
        public AssertionIDReference(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not a SAML assertion ID reference.");
            }

            reference = xmlElement.InnerText.Trim();
        }

        private string reference;

        /// <summary>
        /// Get or set the assertion reference.
        /// </summary>
        public string Reference
        {
            get {return reference;}
            set {reference = value;}
        }

        /// <summary>
        /// Create XML SAML assertion ID reference element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing a SAML assertion ID reference.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "AssertionIDReference", SAML.NamespaceURI);

            xmlElement.AppendChild(xmlDocument.CreateTextNode(reference));

            return xmlElement;
        }
    }
}
