using System;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The Subject class models the SAML Subject element.
    /// </summary>
    public class Subject
    {
        /// <summary>
        /// Determine if the XML element contains a valid SAML subject.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML subject.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Subject") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }

        private NameIdentifier nameIdentifier;
        private SubjectConfirmation subjectConfirmation;

        /// <summary>
        /// Initialize a new instance of the Subject class.
        /// </summary>
        public Subject()
        {
        }

        /// <summary>
        /// Initialize a new instance of the Subject class.
        /// </summary>
        /// <param name="nameIdentifier">The name identifier.</param>
        /// <param name="subjectConfirmation">The subject confirmation, or null.</param>
        public Subject(NameIdentifier nameIdentifier, SubjectConfirmation subjectConfirmation)
        {
            this.nameIdentifier = nameIdentifier;
            this.subjectConfirmation = subjectConfirmation;
        }

        /// <summary>
        /// Initialize a new instance of the Subject class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing a subject.</param>
        public Subject(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not a subject.");
            }

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    XmlElement childXmlElement = (XmlElement)childNode;

                    if (NameIdentifier.IsValid(childXmlElement))
                    {
                        nameIdentifier = new NameIdentifier(childXmlElement);
                    }
                    else if (SubjectConfirmation.IsValid(childXmlElement))
                    {
                        subjectConfirmation = new SubjectConfirmation(childXmlElement);
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the name identifier.
        /// </summary>
        public NameIdentifier NameIdentifier
        {
            get {return nameIdentifier;}
            set {nameIdentifier = value;}
        }

        /// <summary>
        /// Get or set the subject confirmation.
        /// </summary>
        public SubjectConfirmation SubjectConfirmation
        {
            get {return subjectConfirmation;}
            set {subjectConfirmation = value;}
        }

        /// <summary>
        /// Create an XML SAML subject element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing a SAML subject.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "Subject", SAML.NamespaceURI);

            if (nameIdentifier != null)
            {
                xmlElement.AppendChild(nameIdentifier.ToXml(xmlDocument));
            }

            if (subjectConfirmation != null)
            {
                xmlElement.AppendChild(subjectConfirmation.ToXml(xmlDocument));
            }

            return xmlElement;
        }
    }
}
