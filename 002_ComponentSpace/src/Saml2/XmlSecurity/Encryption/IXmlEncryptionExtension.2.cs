using System.Xml;

namespace ComponentSpace.SAML2.XmlSecurity.Encryption
{
    /// <summary>
    /// Defines the interface implemented by XML encryption extensions.
    /// </summary>
    public interface IXmlEncryptionExtension
    {
        /// <summary>
        /// Update the encrypted data element owned by the SAML message.
        /// </summary>
        /// <param name="encryptedDataElement">The encrypted data element.</param>
        /// <returns>The updated element.</returns>
        XmlElement Update(XmlElement encryptedDataElement);
    }
}
