/*
 * Declares a factory that produces a SignedXml object for a given XML element.
 */
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentSpace.SAML2.XmlSecurity.Signature
{
    internal interface ISignedXmlFactory
    {
        SignedXml Create(XmlElement xmlElement);
    }
}
