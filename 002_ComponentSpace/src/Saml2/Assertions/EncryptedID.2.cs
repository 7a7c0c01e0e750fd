using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.XmlSecurity.Encryption;

namespace ComponentSpace.SAML2.Assertions
{
    /// <summary>
    /// A class representing an encrypted ID.
    /// </summary>
    public class EncryptedID : EncryptedElementType
    {
        /// <summary>
        /// Is the XML element an encrypted ID?
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        /// <returns>A true or false indicating whether the XML element is an encrypted ID; otherwise, false.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("EncryptedID") &&
                xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedID"/> class.
        /// </summary>
        public EncryptedID()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedID"/> class.
        /// </summary>
        /// <param name="encryptedData">The encrypted data.</param>
        /// <param name="encryptedKeys">Optional list of encrypted keys.</param>
        public EncryptedID(
            XmlElement      encryptedData,
            XmlNodeList     encryptedKeys)
            : base(encryptedData, encryptedKeys)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedID"/> class.
        /// </summary>
        /// <param name="xmlElement">XML element.</param>
        public EncryptedID(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SAMLSerializationException("The XML is not an EncryptedID.");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedID"/> class.
        /// </summary>
        /// <param name="nameID">Name.</param>
        /// <param name="keyEncryptingKey">Key for encrypting a session symmetric key.</param>
        /// <param name="dataEncryptionMethod">Data encryption method.</param>
        /// <param name="keyInfo">Optional keyInfo.</param>
        public EncryptedID(
            NameID                      nameID,
            AsymmetricAlgorithm         keyEncryptingKey,
            EncryptionMethod            dataEncryptionMethod,
            KeyInfo                     keyInfo)
            : this(
                nameID,
                keyEncryptingKey,
                new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p"),
                dataEncryptionMethod,
                keyInfo)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedID"/> class.
        /// </summary>
        /// <param name="nameID">Name.</param>
        /// <param name="keyEncryptingKey">Key for encrypting a session symmetric key.</param>
        /// <param name="keyEncryptionMethod">Key encryption method.</param>
        /// <param name="dataEncryptionMethod">Data encryption method.</param>
        /// <param name="keyInfo">Optional keyInfo.</param>
        public EncryptedID(
            NameID                      nameID,
            AsymmetricAlgorithm         keyEncryptingKey,
            EncryptionMethod            keyEncryptionMethod,
            EncryptionMethod            dataEncryptionMethod,
            KeyInfo                     keyInfo)
        {
            try
            {
                var xmlDocument = Utility.Xml.CreateDocument();
                var nameIDElement = nameID.ToXml(xmlDocument);
                EncryptedData = XmlEncryption.Encrypt(nameIDElement, keyEncryptingKey, keyEncryptionMethod, dataEncryptionMethod, keyInfo);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLEncryptionException("Failed to encrypt ID.", exception);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedID"/> class.
        /// </summary>
        /// <param name="nameID">Name.</param>
        /// <param name="x509Certificate">Certificate containing a public key for encrypting a session symmetric key.</param>
        /// <param name="dataEncryptionMethod">Data encryption method.</param>
        public EncryptedID(
            NameID                      nameID,
            X509Certificate2            x509Certificate,
            EncryptionMethod            dataEncryptionMethod)
            : this(
                nameID,
                x509Certificate,
                new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p"),
                dataEncryptionMethod)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedID"/> class.
        /// </summary>
        /// <param name="nameID">Name.</param>
        /// <param name="x509Certificate">Certificate containing a public key for encrypting a session symmetric key.</param>
        /// <param name="keyEncryptionMethod">Key encryption method.</param>
        /// <param name="dataEncryptionMethod">Data encryption method.</param>
        public EncryptedID(
            NameID                      nameID,
            X509Certificate2            x509Certificate,
            EncryptionMethod            keyEncryptionMethod,
            EncryptionMethod            dataEncryptionMethod)
        {
            try
            {
                var xmlDocument = Utility.Xml.CreateDocument();
                var nameIDElement = nameID.ToXml(xmlDocument);
                EncryptedData = XmlEncryption.Encrypt(nameIDElement, x509Certificate, keyEncryptionMethod, dataEncryptionMethod);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLEncryptionException("Failed to encrypt ID.", exception);
            }
        }

        /// <summary>
        /// Serialize to XML.
        /// </summary>
        /// <param name="xmlDocument">XML document.</param>
        /// <returns>XML element.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            var encryptedID = xmlDocument.CreateElement("saml", "EncryptedID", "urn:oasis:names:tc:SAML:2.0:assertion");
            ToXml(encryptedID);
            return encryptedID;
        }

        /// <summary>
        /// Decrypt the encrypted ID.
        /// </summary>
        /// <param name="keyDecryptingKey">Key for decrypting a session symmetric key.</param>
        /// <param name="dataEncryptionMethod">Optional data encryption method.</param>
        /// <returns>NameID.</returns>
        public NameID Decrypt(
            AsymmetricAlgorithm         keyDecryptingKey,
            EncryptionMethod            dataEncryptionMethod)
        {
            return Decrypt(keyDecryptingKey, null, dataEncryptionMethod);
        }

        /// <summary>
        /// Decrypt the encrypted ID.
        /// </summary>
        /// <param name="keyDecryptingKey">Key for decrypting a session symmetric key.</param>
        /// <param name="keyEncryptionMethod">Optional key encryption method.</param>
        /// <param name="dataEncryptionMethod">Optional data encryption method.</param>
        /// <returns>NameID.</returns>
        public NameID Decrypt(
            AsymmetricAlgorithm         keyDecryptingKey,
            EncryptionMethod            keyEncryptionMethod,
            EncryptionMethod            dataEncryptionMethod)
        {
            try
            {
                var nameIDElement = XmlEncryption.Decrypt(
                    EncryptedData,
                    EncryptedKeys,
                    keyDecryptingKey,
                    keyEncryptionMethod,
                    dataEncryptionMethod);

                return new NameID(nameIDElement);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLEncryptionException("Failed to decrypt identifier.", exception);
            }
        }

        /// <summary>
        /// Decrypt the encrypted ID.
        /// </summary>
        /// <param name="x509Certificate">Certificate containing a private key for decrypting a session symmetric key.</param>
        /// <param name="dataEncryptionMethod">Optional data encryption method.</param>
        /// <returns>NameID.</returns>
        public NameID Decrypt(
            X509Certificate2        x509Certificate,
            EncryptionMethod        dataEncryptionMethod)
        {
            return Decrypt(x509Certificate, null, dataEncryptionMethod);
        }

        /// <summary>
        /// Decrypt the encrypted ID.
        /// </summary>
        /// <param name="x509Certificate">Certificate containing a private key for decrypting a session symmetric key.</param>
        /// <param name="keyEncryptionMethod">Optional key encryption method.</param>
        /// <param name="dataEncryptionMethod">Optional data encryption method.</param>
        /// <returns>NameID.</returns>
        public NameID Decrypt(
            X509Certificate2        x509Certificate,
            EncryptionMethod        keyEncryptionMethod,
            EncryptionMethod        dataEncryptionMethod)
        {
            try
            {
                var nameIDNode = XmlEncryption.Decrypt(
                    EncryptedData,
                    EncryptedKeys,
                    x509Certificate,
                    keyEncryptionMethod,
                    dataEncryptionMethod);

                return new NameID(nameIDNode);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLEncryptionException("Failed to decrypt identifier.", exception);
            }
        }
    }
}
