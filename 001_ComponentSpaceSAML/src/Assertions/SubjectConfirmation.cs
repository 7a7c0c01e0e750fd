using System;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The SubjectConfirmation class models the SAML SubjectConfirmation element.
    /// </summary>
    public class SubjectConfirmation
    {
        /// <summary>
        /// Determine if the XML element contains a valid SAML subject confirmation.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML subject confirmation.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("SubjectConfirmation") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }

        private IList<string> confirmationMethods = new List<string>();
        private XmlElement subjectConfirmationData;
        private XmlElement keyInfo;

        /// <summary>
        /// Initialize a new instance of the SubjectConfirmation class.
        /// </summary>
        public SubjectConfirmation()
        {
        }

        /// <summary>
        /// Initialize a new instance of the SubjectConfirmation class.
        /// </summary>
        /// <param name="confirmationMethod">The confirmation method.</param>
        public SubjectConfirmation(string confirmationMethod)
        {
            confirmationMethods.Add(confirmationMethod);
        }

        /// <summary>
        /// Initialize a new instance of the SubjectConfirmation class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing a subject confirmation.</param>
        public SubjectConfirmation(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not a subject confirmation.");
            }

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    XmlElement childXmlElement = (XmlElement)childNode;

                    if (childXmlElement.LocalName.Equals("ConfirmationMethod") && childXmlElement.NamespaceURI.Equals(SAML.NamespaceURI))
                    {
                        confirmationMethods.Add(childXmlElement.InnerText.Trim());
                    }
                    else if (childXmlElement.LocalName.Equals("SubjectConfirmationData") && childXmlElement.NamespaceURI.Equals(SAML.NamespaceURI))
                    {
                        subjectConfirmationData = childXmlElement;
                    }
                    else if (childXmlElement.LocalName.Equals("KeyInfo") && childXmlElement.NamespaceURI.Equals(System.Security.Cryptography.Xml.SignedXml.XmlDsigNamespaceUrl))
                    {
                        keyInfo = childXmlElement;
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the confirmation methods.
        /// </summary>
        public IList<string> ConfirmationMethods
        {
            get {return confirmationMethods;}
            set {confirmationMethods = value;}
        }

        /// <summary>
        /// Get or set the subject confirmation data element.
        /// </summary>
        public XmlElement SubjectConfirmationData
        {
            get {return subjectConfirmationData;}
            set {subjectConfirmationData = value;}
        }

        /// <summary>
        /// Get or set the ds:KeyInfo element.
        /// </summary>
        public XmlElement KeyInfo
        {
            get {return keyInfo;}
            set {keyInfo = value;}
        }

        /// <summary>
        /// Create an XML SAML subject confirmation element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing a SAML subject confirmation.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "SubjectConfirmation", SAML.NamespaceURI);

            foreach (string confirmationMethod in confirmationMethods)
            {
                XmlElement confirmationMethodXmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "ConfirmationMethod", SAML.NamespaceURI);
                confirmationMethodXmlElement.AppendChild(xmlDocument.CreateTextNode(confirmationMethod));
                xmlElement.AppendChild(confirmationMethodXmlElement);
            }

            if (subjectConfirmationData != null)
            {
                xmlElement.AppendChild(xmlDocument.ImportNode(subjectConfirmationData, true));
            }

            if (keyInfo != null)
            {
                xmlElement.AppendChild(xmlDocument.ImportNode(keyInfo, true));
            }

            return xmlElement;
        }
    }
}
