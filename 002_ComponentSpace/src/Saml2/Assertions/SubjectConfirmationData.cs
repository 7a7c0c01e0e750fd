using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Protocols;
using ComponentSpace.Saml2.Utility;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.Assertions
{
    /// <summary>
    /// Subject confirmation data.
    /// </summary>
    public class SubjectConfirmationData
    {
        /// <summary>
        /// Is valid Subject confirmation data.
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        /// <returns>True; if a valid Subject confirmation data.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return (xmlElement.IsElement("SubjectConfirmationData", "urn:oasis:names:tc:SAML:2.0:assertion"));
        }

        /// <summary>
        /// Initializes a new <see cref="SubjectConfirmationData"/> instance.
        /// </summary>
        public SubjectConfirmationData()
        {
        }

        /// <summary>
        /// Initializes a new <see cref="SubjectConfirmationData"/> instance valid for the time span either side of now.
        /// </summary>
        /// <param name="timeSpan">Time span.</param>
        public SubjectConfirmationData(TimeSpan timeSpan)
        {
            DateTime now = DateTime.UtcNow;
            NotOnOrAfter = now.Add(timeSpan);
            NotBefore = now.Subtract(timeSpan);
        }

        /// <summary>
        /// Initializes a new <see cref="SubjectConfirmationData"/> instance from an XML element.
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        public SubjectConfirmationData(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SamlSerializationException("The XML is not a SubjectConfirmationData.");
            }

            NotBefore = xmlElement.GetDateTimeAttribute("NotBefore");
            NotOnOrAfter = xmlElement.GetDateTimeAttribute("NotOnOrAfter");
            Recipient = xmlElement.GetStringAttribute("Recipient");
            InResponseTo = xmlElement.GetStringAttribute("InResponseTo");
            Address = xmlElement.GetStringAttribute("Address");

            foreach (XmlAttribute attribute in xmlElement.Attributes)
            {
                XmlAttributes[attribute.Name] = attribute.Value;
            }

            Data = xmlElement.GetChildElements();
        }

        /// <summary>
        /// Is the asssertion within the valid time period?
        /// </summary>
        /// <returns>True; if within the valid time period.</returns>
        public bool IsWithinTimePeriod()
        {
            return (IsWithinTimePeriod(new TimeSpan()));
        }

        /// <summary>
        /// Is the asssertion within the valid time period?
        /// </summary>
        /// <param name="clockSkew">Clock skew.</param>
        /// <returns>True; if within the valid time period.</returns>
        public bool IsWithinTimePeriod(TimeSpan clockSkew)
        {
            var utcNow = DateTime.UtcNow;

            if (NotBefore != null)
            {
                if (utcNow < NotBefore - clockSkew)
                {
                    logger.LogDebug($"The current UTC date/time is {utcNow}. The clock skew is {clockSkew}. The NotBefore date/time is {NotBefore}. The NotBefore date/time with skew is {NotBefore - clockSkew}.");
                    return (false);
                }
            }

            if (NotOnOrAfter != null)
            {
                if (utcNow >= NotOnOrAfter + clockSkew)
                {
                    logger.LogDebug($"The current UTC date/time is {utcNow}. The clock skew is {clockSkew}. The NotOnOrAfter date/time is {NotOnOrAfter}. The NotOnOrAfter date/time with skew is {NotOnOrAfter + clockSkew}.");
                    return (false);
                }
            }

            return (true);
        }

        /// <summary>
        /// Gets an XML element.
        /// </summary>
        /// <param name="xmlDocument">XML document.</param>
        /// <returns>XmlElement.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            var xmlElement = xmlDocument.CreateElement("saml", "SubjectConfirmationData", "urn:oasis:names:tc:SAML:2.0:assertion");

            xmlElement.SetDateTimeAttribute("NotBefore", NotBefore);
            xmlElement.SetDateTimeAttribute("NotOnOrAfter", NotOnOrAfter);
            xmlElement.SetStringAttribute("Recipient", Recipient);
            xmlElement.SetStringAttribute("InResponseTo", InResponseTo);
            xmlElement.SetStringAttribute("Address", Address);

            if (XmlAttributes != null)
            {
                foreach (var name in XmlAttributes.Keys)
                {
                    if (name == "NotBefore" || name == "NotOnOrAfter" || name == "Recipient" || name == "InResponseTo" || name == "Address")
                    {
                        continue;
                    }

                    xmlElement.SetAttribute(name, XmlAttributes[name]);
                }
            }

            if (Data != null)
            {
                foreach (var childXmlElement in Data)
                {
                    xmlElement.AddChild(xmlDocument.ImportNode(childXmlElement, true));
                }
            }

            return (xmlElement);
        }

        #region Public Properties
        /// <summary>
        /// Gets or sets the not before.
        /// </summary>
        public DateTime? NotBefore { get; set; }

        /// <summary>
        /// Gets or sets the not on or after.
        /// </summary>
        public DateTime? NotOnOrAfter { get; set; }

        /// <summary>
        /// Gets or sets the recipient.
        /// </summary>
        public string Recipient { get; set; }

        /// <summary>
        /// Gets or sets the Response ID.
        /// </summary>
        public string InResponseTo { get; set; }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public IEnumerable<XmlElement> Data { get; set; }

        /// <summary>
        /// Gets or sets the XML Attributes.
        /// </summary>
        public IDictionary<string, string> XmlAttributes { get; set; } = new Dictionary<string, string>();
        #endregion

        #region Private Fields.
        private readonly ILogger<SubjectConfirmationData> logger = LogUtility.LoggerFactory.CreateLogger<SubjectConfirmationData>();
        #endregion
    }
}
