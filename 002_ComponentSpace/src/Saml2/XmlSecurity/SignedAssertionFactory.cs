using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Extensions.Logging;
using ComponentSpace.Saml2.XmlSecurity.Signature;

namespace ComponentSpace.Saml2.XmlSecurity
{
  /// <summary>
  /// Factory class used to create a signed XML object.
  /// </summary>
  /// <remarks>Initializes a new instance of the <see cref="SignedAssertionFactory"/> class.</remarks>
  /// <param name="loggerFactory">The logger factory.</param>
  internal class SignedAssertionFactory(ILoggerFactory loggerFactory) : ISignedXmlFactory
  {
    /// <summary>
    /// Creates a signed XML object.
    /// </summary>
    /// <param name="xmlElement">XmlElement to be signed.</param>
    /// <returns>Signed XML object.</returns>
    public SignedXml Create(XmlElement xmlElement)
    {
      return new SignedAssertion(xmlElement, loggerFactory);
    }
  }
}
