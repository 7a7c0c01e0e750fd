using System.Xml;

using System.Collections.Generic;

using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Assertions;

namespace ComponentSpace.Saml2.Protocols
{
    /// <summary>
    /// The SamlResponse class encapsulates a SAML 2.0 Response element.
    /// </summary>
    public class SamlResponse : StatusResponseType
    {
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.IsElement("Response", Namespace.Protocol);
        }

        public IList<AssertionListItem> Assertions { get; set; } = new List<AssertionListItem>();

        public SamlResponse()
        {
        }

        public SamlResponse(XmlElement xmlElement)
            : base(xmlElement)
        {
            if (!IsValid(xmlElement))
                throw new SamlSerializationException("The XML is not a SAML Response.");

            XmlElement[] contentTypeXmlElements = xmlElement.GetChildElements().ToArray();

            foreach (XmlElement contentTypeXmlElement in contentTypeXmlElements)
            {
                if (AssertionListItem.IsValid(contentTypeXmlElement))
                    Assertions.Add(new AssertionListItem(contentTypeXmlElement));
            }
        }

        /// <summary>
        /// Get the first unsigned assertion in the response.
        /// </summary>
        /// <returns>The unsigned assertion.</returns>
        /// <remarks>
        /// A response can contain multiple unsigned assertions, each containing an
        /// individual signature. This method returns the first unsigned assertion.
        /// </remarks>
        public SamlAssertion GetUnsignedAssertion()
        { 
            IList<SamlAssertion> unsignedAssertions = GetUnsignedAssertions();

            if (unsignedAssertions.Count == 0)
                return null;

            return unsignedAssertions[0]; 
        }

        /// <summary>
        /// Get the first signed assertion in the response.
        /// </summary>
        /// <returns>The signed assertion.</returns>
        /// <remarks>
        /// A response can contain multiple signed assertions, each containing an
        /// individual signature. This method returns the first signed assertion.
        /// </remarks>
        public XmlElement GetSignedAssertion()
        {
            IList<XmlElement> signedAssertions = GetSignedAssertions();

            if (signedAssertions.Count == 0)
                return null;

            return signedAssertions[0];
        }

        /// <summary>
        /// Get the first encrypted assertion in the response.
        /// </summary>
        /// <returns>The encrypted assertion.</returns>
        /// <remarks>
        /// A response can contain multiple encrypted assertions, each containing an
        /// individual signature. This method returns the first encrypted assertion.
        /// </remarks>
        public EncryptedAssertion GetEncryptedAssertion()
        {
            IList<EncryptedAssertion> encryptedAssertions = GetEncryptedAssertions();

            if (encryptedAssertions.Count == 0)
                return null;

            return encryptedAssertions[0];
        }

        /// <summary>
        /// Get all the unsigned assertions in the response.
        /// </summary>
        /// <returns>The unsigned assertions.</returns>
        public IList<SamlAssertion> GetUnsignedAssertions()
        {
            IList<SamlAssertion> unsignedAssertions = new List<SamlAssertion>();

            foreach(AssertionListItem assertionListItem in Assertions)
            {
                if (assertionListItem.SamlAssertion != null)
                    unsignedAssertions.Add(assertionListItem.SamlAssertion);
            }

            return unsignedAssertions;
        }

        /// <summary>
        /// Get all the signed assertions in the response.
        /// </summary>
        /// <returns>The signed assertions.</returns>
        public IList<XmlElement> GetSignedAssertions()
        {
            IList<XmlElement> signedAssertions = new List<XmlElement>();

            foreach (AssertionListItem assertionListItem in Assertions)
            {
                if (assertionListItem.SignedAssertion != null)
                    signedAssertions.Add(assertionListItem.SignedAssertion);
            }

            return signedAssertions;
        }

        /// <summary>
        /// Get all the encrypted assertions in the response.
        /// </summary>
        /// <returns>The encrypted assertions.</returns>
        public IList<EncryptedAssertion> GetEncryptedAssertions()
        {
            IList<EncryptedAssertion> encryptedAssertions = new List<EncryptedAssertion>();

            foreach (AssertionListItem assertionListItem in Assertions)
            {
                if (assertionListItem.EncryptedAssertion != null)
                    encryptedAssertions.Add(assertionListItem.EncryptedAssertion);
            }

            return encryptedAssertions;
        }

        /// <summary>
        /// Convert the response to its XML representation.
        /// </summary>
        /// <param name="xmlDocument">The XML document used to create the element.</param>
        /// <returns>The XML element.</returns>
        public override XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(Prefix.Protocol, "Response", Namespace.Protocol);

            base.ToXml(xmlElement);

            foreach (AssertionListItem assertionListItem in Assertions)
            {
                xmlElement.AddChild(assertionListItem.ToXml(xmlDocument));
            }

            return xmlElement;
        }
    }
}
