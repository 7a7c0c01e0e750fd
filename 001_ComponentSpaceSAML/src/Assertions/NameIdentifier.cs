using System;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The NameIdentifier class models the SAML NameIdentifier element.
    /// </summary>
    public class NameIdentifier
    {
        /// <summary>
        /// Determine if the XML element contains a valid SAML name identifier.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML name identifier.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("NameIdentifier") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }

        private string nameQualifier;
        private string format;
        private string name;

        /// <summary>
        /// Initialize a new instance of the NameIdentifier class.
        /// </summary>
        public NameIdentifier()
        {
        }

        /// <summary>
        /// Initialize a new instance of the NameIdentifier class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="format">The name format, or null.</param>
        public NameIdentifier(string name, string format)
        {
            this.name = name;
            this.format = format;
        }

        /// <summary>
        /// Initialize a new instance of the NameIdentifier class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing a name identifier.</param>
        public NameIdentifier(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not a name identifier.");
            }

            if (xmlElement.HasAttribute("NameQualifier"))
            {
                nameQualifier = xmlElement.GetAttribute("NameQualifier").Trim();
            }

            if (xmlElement.HasAttribute("Format"))
            {
                format = xmlElement.GetAttribute("Format").Trim();
            }

            name = xmlElement.InnerText.Trim();
        }

        /// <summary>
        /// Get or set the name qualifier.
        /// </summary>
        public string NameQualifier
        {
            get {return nameQualifier;}
            set {nameQualifier = value;}
        }

        /// <summary>
        /// Get or set the name format.
        /// </summary>
        public string Format
        {
            get {return format;}
            set {format = value;}
        }

        /// <summary>
        /// Get or set the name.
        /// </summary>
        public string Name
        {
            get {return name;}
            set {name = value;}
        }

        /// <summary>
        /// Create an XML SAML name identifier element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing a SAML name identifier.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "NameIdentifier", SAML.NamespaceURI);

            if (nameQualifier != null)
            {
                xmlElement.SetAttribute("NameQualifier", nameQualifier);
            }

            if (format != null)
            {
                xmlElement.SetAttribute("Format", format);
            }

            xmlElement.AppendChild(xmlDocument.CreateTextNode(name));

            return xmlElement;
        }
    }
}
