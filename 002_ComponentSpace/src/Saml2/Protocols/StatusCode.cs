/*
 * Maps a SAML StatusCode element to and from an object. The code is the Value attribute, and a
 * nested StatusCode child is held as a subordinate code, recursively.
 */
using System.Xml;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The StatusCode class encapsulates a SAML 2.0 StatusCode element.
    /// </summary>
    public class StatusCode
    {
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("StatusCode", Namespace.Protocol);
        }

        public string Code { get; set; }
        public StatusCode SubordinateStatusCode { get; set; }

        public StatusCode()
        {
        }

        public StatusCode(string code)
        {
            Code = code;
        }

        public StatusCode(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a StatusCode.");

            Code = xmlElement.GetStringAttribute("Value");

            XmlElement[] childXmlElements = xmlElement.GetChildElements().ToArray();

            // Only StatusCode children are read, each parsed recursively; if there are several,
            // the last wins.
            foreach (XmlElement childXmlElement in childXmlElements)
            {
                if (IsValid(childXmlElement))
                    SubordinateStatusCode = new StatusCode(childXmlElement);
            }
        }

        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "StatusCode", Namespace.Protocol);
            xmlElement.SetStringAttribute("Value", Code);
            // The recursion writes the whole chain, nesting each subordinate code inside its
            // parent.
            xmlElement.AddChild(SubordinateStatusCode?.ToXml(xmlDocument));

            return xmlElement;
        }

        /// <summary>
        /// Returns only the top-level code, which may be null; subordinate codes are left out.
        /// </summary>
        public override string ToString()
        {
            return Code;
        }
    }
}
