/*
 * Maps a SAML RequestedAuthnContext element, made of a Comparison attribute and a list of
 * authentication-context items, to and from an object.
 */
using System.Xml;

using System.Collections.Generic;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The RequestedAuthnContext class encapsulates a SAML 2.0 RequestedAuthnContext element.
    /// </summary>
    public class RequestedAuthnContext
    {
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("RequestedAuthnContext", Namespace.Protocol);
        }

        public string Comparison { get; set; }
        /// <summary>
        /// Starts as an empty list so the XML constructor can add to it; ToXml iterates it, so it
        /// must not be set to null.
        /// </summary>
        public IList<AuthnContextListItem> AuthenticationContexts { get; set; }= new List<AuthnContextListItem>();

        public RequestedAuthnContext()
        {
        }

        public RequestedAuthnContext(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a RequestedAuthnContext.");

            Comparison = xmlElement.GetStringAttribute("Comparison");
            XmlElement[] listItemElements = xmlElement.GetChildElements().ToArray();

            // Every child element is passed to AuthnContextListItem without checking its name, and
            // the items keep document order.
            foreach (XmlElement listItemElement in listItemElements)
            {
                AuthenticationContexts.Add(new AuthnContextListItem(listItemElement));
            }
        }

        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "RequestedAuthnContext", Namespace.Protocol);
            xmlElement.SetStringAttribute("Comparison", Comparison);

            // Items are written back in list order, each built in the same document as the parent
            // element.
            foreach (AuthnContextListItem authnContext in AuthenticationContexts)
            {
                xmlElement.AddChild(authnContext.ToXml(xmlDocument));
            }

            return xmlElement;
        }
    }
}
