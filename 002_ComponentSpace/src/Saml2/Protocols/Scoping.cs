/*
 * Maps a SAML Scoping element, made of a ProxyCount attribute, an optional IdpList and any number
 * of RequesterID children, to and from an object.
 */
using System.Xml;

using System.Collections.Generic;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The Scoping class encapsulates a SAML 2.0 Scoping element.
    /// </summary>
    public class Scoping
    {
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("Scoping", Namespace.Protocol);
        }

        public int? ProxyCount { get; set; }
        /// <summary>
        /// Initialised empty so parsing can add to it; ToXml iterates it, so it must not be set to
        /// null.
        /// </summary>
        public IList<RequesterID> RequesterIDs { get; set; } = new List<RequesterID>();
        public IdpList IdpList { get; set; }

        public Scoping()
        {
        }

        public Scoping(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a Scoping.");

            ProxyCount = xmlElement.GetIntegerAttribute("ProxyCount");

            XmlElement[] childXmlElements = xmlElement.GetChildElements().ToArray();

            // Children other than IdpList and RequesterID are ignored. A second IdpList replaces
            // the first, while RequesterIDs accumulate in document order.
            foreach (XmlElement childXmlElement in childXmlElements)
            {
                if (IdpList.IsValid(childXmlElement))
                    IdpList = new IdpList(childXmlElement);
                else if (RequesterID.IsValid(childXmlElement))
                    RequesterIDs.Add(new RequesterID(childXmlElement));
            }
        }

        /// <summary>
        /// Writes IdpList before the RequesterIDs, whatever order they had when the element was
        /// read.
        /// </summary>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "Scoping", Namespace.Protocol);
            xmlElement.SetIntegerAttribute("ProxyCount", ProxyCount);
            xmlElement.AddChild(IdpList?.ToXml(xmlDocument));

            foreach (RequesterID requesterID in RequesterIDs)
            {
                xmlElement.AddChild(requesterID.ToXml(xmlDocument));
            }

            return xmlElement;
        }
    }
}
