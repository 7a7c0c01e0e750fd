/*
 * Represents a SAML SubjectQuery request. All its data comes from the base types, and this class
 * adds only the element name and the name check.
 */
using System.Xml;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Assertions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The SubjectQuery class encapsulates a SAML 2.0 SubjectQuery element.
    /// </summary>
    public class SubjectQuery : SubjectQueryAbstractType
    {
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("SubjectQuery", Namespace.Protocol);
        }

        public SubjectQuery()
        {
        }

        public SubjectQuery(Subject subject)
            : base(subject)
        {
        }

        /// <summary>
        /// The base constructors run first, so the license check and parsing happen before an
        /// element with the wrong name is rejected here.
        /// </summary>
        public SubjectQuery(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a SubjectQuery.");
        }

        public override XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "SubjectQuery", Namespace.Protocol);

            // Fills the new element with the shared request attributes and the Issuer, Extensions
            // and Subject children.
            base.ToXml(xmlElement);

            return xmlElement;
        }
    }
}
