using System.Collections.Generic;
using System.Security.Cryptography.Xml;

namespace ComponentSpace.SAML2.XmlSecurity.Encryption
{
    /// <summary>
    /// Provides XML encryption/decryption extensions.
    /// </summary>
    public static class XmlEncryptionExtensions
    {
        /// <summary>
        /// The known key encryption extensions mapped by encryption key method.
        /// </summary>
        public static IDictionary<string, IXmlKeyEncryptionExtension> KeyEncryptionExtensions { get; } =
            new Dictionary<string, IXmlKeyEncryptionExtension>();

        /// <summary>
        /// The known data encryption extensions mapped by encryption key method.
        /// </summary>
        public static IDictionary<string, IXmlDataEncryptionExtension> DataEncryptionExtensions { get; } =
            new Dictionary<string, IXmlDataEncryptionExtension>();
    }
}
