using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.XmlSecurity
{
  /// <summary>
  /// Provides a base class from which the class used to sign SAML assertions can derive.
  /// </summary>
  /// <remarks>
  /// Initializes a new instance of the <see cref="SignedAssertion"/> class.
  /// </remarks>
  /// <param name="xmlElement">The XML element representing the signed XML document.</param>
  /// <param name="loggerFactory">The logger factory.</param>
  internal class SignedAssertion(XmlElement xmlElement, ILoggerFactory loggerFactory) : SignedXml(xmlElement)
  {
    private XmlElement signedElement = xmlElement;
    private readonly ILogger<SignedAssertion> logger = loggerFactory.CreateLogger<SignedAssertion>();

    /// <summary>
    /// Gets the element corresponding to a passed ID.
    /// </summary>
    /// <param name="document">Document containing the Id to check.</param>
    /// <param name="id">ID of the signed element.</param>
    /// <returns>Signed element with a specific ID within an XML document.</returns>
    public override XmlElement GetIdElement(XmlDocument document, string id)
    {
      if (signedElement == null)
      {
        logger.LogDebug("A signed SAML assertion element hasn't been specified.");

        return null;
      }

      if (signedElement.GetAttribute("ID") != id)
      {
        logger.LogDebug("The SAML assertion ID " + signedElement.GetAttribute("ID") + " doesn't match the expected ID " + id + ".");

        return null;
      }

      return signedElement;
    }
  }
}
