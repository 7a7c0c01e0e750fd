/*
 * Holds the attributes and children shared by SAML status responses, such as SamlResponse, and
 * moves them between object and XML. Subclasses name the element in the abstract
 * ToXml(XmlDocument) and call ToXml(XmlElement) to write the common part first. ToXml() and
 * ToString() wrap that in a fresh document, and IsSuccess reads the top-level status code parsed
 * here.
 */
using System;
using System.Xml;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Assertions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The StatusResponseType class describes a SAML 2.0 StatusResponseType element.
    /// </summary>
    public abstract class StatusResponseType
    {
        public string ID { get; set; }
        /// <summary>
        /// Left null by the default constructor, unlike ID, Version and IssueInstant.
        /// </summary>
        public string InResponseTo { get; set; }
        public string Version { get; set; }
        public DateTime? IssueInstant { get; set; }
        public string Destination { get; set; }
        public string Consent { get; set; }
        public Issuer Issuer { get; set; }
        public Extensions Extensions { get; set; }
        public Status Status { get; set; }

        public StatusResponseType()
        {
            License.Check();

            // A new response gets a random ID (32 is passed to the generator), version 2.0 and the
            // current UTC time.
            ID = RandomNumber.GenerateRandomID(32);
            Version = "2.0";
            IssueInstant = DateTime.UtcNow;
        }

        /// <summary>
        /// Does not check the element's name; SamlResponse's constructor checks it only after this
        /// one has read the common data.
        /// </summary>
        public StatusResponseType(XmlElement xmlElement)
        {
            License.Check();

            ID = xmlElement.GetStringAttribute("ID");
            InResponseTo = xmlElement.GetStringAttribute("InResponseTo");
            Version = xmlElement.GetStringAttribute("Version");
            IssueInstant = xmlElement.GetDateTimeAttribute("IssueInstant");
            Destination = xmlElement.GetStringAttribute("Destination");
            Consent = xmlElement.GetStringAttribute("Consent");

            XmlElement[] childXmlElements = xmlElement.GetChildElements().ToArray();

            // Only Issuer, Extensions and Status children are read here. Others, such as
            // assertions, are left for subclasses, and a repeated child replaces the earlier one.
            foreach (XmlElement childXmlElement in childXmlElements)
            {
                if (Issuer.IsValid(childXmlElement))
                    Issuer = new Issuer(childXmlElement);
                else if (Extensions.IsValid(childXmlElement))
                    Extensions = new Extensions(childXmlElement);
                else if (Status.IsValid(childXmlElement))
                    Status = new Status(childXmlElement);
            }
        }

        /// <summary>
        /// Check if the status of the response is success.
        /// </summary>
        /// <returns>True if the status is success.</returns>
        public bool IsSuccess()
        {
            // Looks only at the top-level code, so a subordinate code does not change the result,
            // and a missing Status, StatusCode or Code gives false. For example, a top-level
            // Success with any subordinate code still returns true.
            return Status != null && Status.StatusCode != null && Status.StatusCode.Code != null &&
                Status.StatusCode.Code == SamlStatusCode.Success;
        }

        public abstract XmlElement ToXml(XmlDocument xmlDocument);

        public virtual XmlElement ToXml()
        {
            XmlDocument xmlDocument = XmlExtensions.CreateDocument();

            XmlElement xmlElement = ToXml(xmlDocument);
            // Makes the element the root of the new document, so its OwnerDocument is that
            // document.
            xmlDocument.AppendChild(xmlElement);

            return xmlElement;
        }

        /// <summary>
        /// Writes the attributes, then Issuer, Extensions and Status in that order. SamlResponse
        /// calls this before adding its assertions, so the assertions follow Status.
        /// </summary>
        public virtual void ToXml(XmlElement xmlElement)
        {
            xmlElement.SetStringAttribute("ID", ID);
            xmlElement.SetStringAttribute("InResponseTo", InResponseTo);
            xmlElement.SetStringAttribute("Version", Version);
            xmlElement.SetDateTimeAttribute("IssueInstant", IssueInstant);
            xmlElement.SetStringAttribute("Destination", Destination);
            xmlElement.SetStringAttribute("Consent", Consent);

            xmlElement.AddChild(Issuer?.ToXml(xmlElement.OwnerDocument));
            xmlElement.AddChild(Extensions?.ToXml(xmlElement.OwnerDocument));
            xmlElement.AddChild(Status?.ToXml(xmlElement.OwnerDocument));
        }

        /// <summary>
        /// Get the issuer from the response.
        /// </summary>
        /// <param name="xmlElement">The response.</param>
        /// <returns>The issuer.</returns>
        public static Issuer GetIssuer(XmlElement xmlElement)
        {
            return Issuer.GetIssuer(xmlElement);
        }

        /// <summary>
        /// Get the name of the issuer from the response.
        /// </summary>
        /// <param name="xmlElement">The response.</param>
        /// <returns>The name of the issuer.</returns>
        public static string GetIssuerName(XmlElement xmlElement)
        {
            return Issuer.GetIssuerName(xmlElement);
        }

        /// <summary>
        /// Output the response as XML.
        /// </summary>
        /// <returns>The response XML.</returns>
        public override string ToString()
        {
            return ToXml().OuterXml;
        }
    }
}
