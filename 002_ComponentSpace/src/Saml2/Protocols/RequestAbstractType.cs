/*
 * Holds the attributes and children shared by SAML protocol requests and moves them between object
 * and XML. Subclasses name the element in the abstract ToXml(XmlDocument) and call
 * ToXml(XmlElement) to write the common part. ToXml() and ToString() wrap that in a fresh
 * document. Both constructors run License.Check before setting anything.
 */
using System;
using System.Xml;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Assertions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The RequestAbstractType class describes a SAML 2.0 RequestAbstractType element.
    /// </summary>
    public abstract class RequestAbstractType
    {
        public string ID { get; set; }
        public string Version { get; set; }
        public DateTime? IssueInstant { get; set; }
        public string Destination { get; set; }
        public string Consent { get; set; }
        public Issuer Issuer { get; set; }
        public Extensions Extensions { get; set; }

        public RequestAbstractType()
        {
            License.Check();

            // A new request gets a random ID (32 is passed to the generator), version 2.0 and the
            // current UTC time, so it can be sent without setting these.
            ID = RandomNumber.GenerateRandomID(32);
            Version = "2.0";
            IssueInstant = DateTime.UtcNow;
        }

        /// <summary>
        /// Does not check the element's name; subclass constructors do that only after this one has
        /// read the common data.
        /// </summary>
        public RequestAbstractType(XmlElement xmlElement)
        {
            License.Check();

            ID = xmlElement.GetStringAttribute("ID");
            Version = xmlElement.GetStringAttribute("Version");
            IssueInstant = xmlElement.GetDateTimeAttribute("IssueInstant");
            Destination = xmlElement.GetStringAttribute("Destination");
            Consent = xmlElement.GetStringAttribute("Consent");

            XmlElement[] childXmlElements = xmlElement.GetChildElements().ToArray();

            // Only Issuer and Extensions children are read here, and other children are left for
            // subclasses. A repeated child replaces the earlier one, so the last wins.
            foreach (XmlElement childXmlElement in childXmlElements)
            {
                if (Issuer.IsValid(childXmlElement))
                    Issuer = new Issuer(childXmlElement);
                else if (Extensions.IsValid(childXmlElement))
                    Extensions = new Extensions(childXmlElement);
            }
        }

        public abstract XmlElement ToXml(XmlDocument xmlDocument);

        public virtual XmlElement ToXml()
        {
            XmlDocument xmlDocument = XmlExtensions.CreateDocument();

            XmlElement xmlElement = ToXml(xmlDocument);
            // Makes the element the document's root, so the returned element's OwnerDocument is
            // this new document.
            xmlDocument.AppendChild(xmlElement);

            return xmlElement;
        }

        /// <summary>
        /// Writes the attributes, then Issuer, then Extensions, so a subclass that calls this first
        /// gets its own children after them.
        /// </summary>
        public virtual void ToXml(XmlElement xmlElement)
        {
            xmlElement.SetStringAttribute("ID", ID);
            xmlElement.SetStringAttribute("Version", Version);
            xmlElement.SetDateTimeAttribute("IssueInstant", IssueInstant);
            xmlElement.SetStringAttribute("Destination", Destination);
            xmlElement.SetStringAttribute("Consent", Consent);

            xmlElement.AddChild(Issuer?.ToXml(xmlElement.OwnerDocument));
            xmlElement.AddChild(Extensions?.ToXml(xmlElement.OwnerDocument));
        }

        /// <summary>
        /// Get the issuer from the request.
        /// </summary>
        /// <param name="xmlElement">The request.</param>
        /// <returns>The issuer.</returns>
        public static Issuer GetIssuer(XmlElement xmlElement)
        {
            return Issuer.GetIssuer(xmlElement);
        }

        /// <summary>
        /// Get the name of the issuer from the request.
        /// </summary>
        /// <param name="xmlElement">The request.</param>
        /// <returns>The name of the issuer.</returns>
        public static string GetIssuerName(XmlElement xmlElement)
        {
            return Issuer.GetIssuerName(xmlElement);
        }

        /// <summary>
        /// Output the request as XML.
        /// </summary>
        /// <returns>The request XML.</returns>
        public override string ToString()
        {
            return ToXml().OuterXml;
        }
    }
}
