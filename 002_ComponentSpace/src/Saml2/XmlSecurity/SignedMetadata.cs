using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.XmlSecurity
{
  /// <summary>
  /// Provides a base class from which the class used to sign SAML metadata can derive.
  /// </summary>
  /// <remarks>
  /// Initializes a new instance of the <see cref="SignedMetadata"/> class.
  /// </remarks>
  /// <param name="xmlElement">The XML element representing the signed XML document.</param>
  /// <param name="loggerFactory">The logger factory.</param>
  internal class SignedMetadata(XmlElement xmlElement, ILoggerFactory loggerFactory) : SignedXml(xmlElement)
  {
    private XmlElement signedElement = xmlElement;
    private readonly ILogger<SignedMetadata> logger = loggerFactory.CreateLogger<SignedMetadata>();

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
        logger.LogDebug("A signed SAML metadata element hasn't been specified.");

        return null;
      }

      if (signedElement.GetAttribute("ID") != id)
      {
        logger.LogDebug("The SAML metadata ID " + signedElement.GetAttribute("ID") + " doesn't match the expected ID " + id + ".");

        return null;
      }

      return signedElement;
    }
  }
}
