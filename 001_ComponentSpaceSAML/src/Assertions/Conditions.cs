using System;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The Conditions class models the SAML Conditions element.
    /// </summary>
    /// <remarks>
    /// An absent NotBefore or NotOnOrAfter attribute is DateTime.MinValue. The conditions are kept as XML elements,
    /// for example saml:AudienceRestrictionCondition and saml:DoNotCacheCondition.
    /// </remarks>
    public class Conditions
    {
        /// <summary>
        /// Determine if the XML element contains valid SAML conditions.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains valid SAML conditions.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Conditions") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }

        private DateTime notBefore;
        private DateTime notOnOrAfter;
        private IList<XmlElement> conditions = new List<XmlElement>();

        /// <summary>
        /// Initialize a new instance of the Conditions class.
        /// </summary>
        public Conditions()
        {
        }

        /// <summary>
        /// Initialize a new instance of the Conditions class.
        /// </summary>
        /// <param name="notBefore">The time from which the assertion is valid.</param>
        /// <param name="notOnOrAfter">The time at which the assertion expires.</param>
        public Conditions(DateTime notBefore, DateTime notOnOrAfter)
        {
            this.notBefore = notBefore;
            this.notOnOrAfter = notOnOrAfter;
        }

        /// <summary>
        /// Initialize a new instance of the Conditions class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing conditions.</param>
        public Conditions(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not conditions.");
            }

            if (xmlElement.HasAttribute("NotBefore"))
            {
                notBefore = SAML.ToDateTime(xmlElement.GetAttribute("NotBefore").Trim());
            }

            if (xmlElement.HasAttribute("NotOnOrAfter"))
            {
                notOnOrAfter = SAML.ToDateTime(xmlElement.GetAttribute("NotOnOrAfter").Trim());
            }

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    conditions.Add((XmlElement)childNode);
                }
            }
        }

        /// <summary>
        /// Get or set the time from which the assertion is valid.
        /// </summary>
        public DateTime NotBefore
        {
            get {return notBefore;}
            set {notBefore = value;}
        }

        /// <summary>
        /// Get or set the time at which the assertion expires.
        /// </summary>
        public DateTime NotOnOrAfter
        {
            get {return notOnOrAfter;}
            set {notOnOrAfter = value;}
        }

        /// <summary>
        /// Get or set the condition elements.
        /// </summary>
        public IList<XmlElement> ConditionsList
        {
            get {return conditions;}
            set {conditions = value;}
        }

        /// <summary>
        /// Create an XML SAML conditions element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing SAML conditions.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "Conditions", SAML.NamespaceURI);

            if (notBefore != DateTime.MinValue)
            {
                xmlElement.SetAttribute("NotBefore", SAML.ToDateTimeString(notBefore));
            }

            if (notOnOrAfter != DateTime.MinValue)
            {
                xmlElement.SetAttribute("NotOnOrAfter", SAML.ToDateTimeString(notOnOrAfter));
            }

            foreach (XmlElement condition in conditions)
            {
                xmlElement.AppendChild(xmlDocument.ImportNode(condition, true));
            }

            return xmlElement;
        }
    }
}
